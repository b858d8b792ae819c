// Stand-in for the jump list library's AutomaticDestination, which is not served here:
// only the type that AutomaticDestinationWithTimestamp holds.
namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
    }
}
