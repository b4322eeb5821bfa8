// Stand-in for the NCron scheduling library, which NuGet does not serve. FormMain names
// NCron.Service.SchedulingService for a field and calls nothing on it, so the class is empty.
namespace NCron.Service
{
    public class SchedulingService
    {
    }
}
