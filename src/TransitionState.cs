/*
 * Internal transition states, implicitly numbered zero to four in listed order.
 */
namespace WP7XNASDK
{
    internal enum TransitionState
    {
        SlidingOut, SlidingIn, Custom, Complete, Inactive
    }
}
