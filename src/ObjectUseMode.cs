/*
 * Four object use modes, where LeaveAsIs is the only negative value, -1.
 */
namespace HostServices
{
    public enum ObjectUseMode
    {
        LeaveAsIs = -1,
        None = 0,
        Loaded = 1,
        Locked = 2,
    }
}
