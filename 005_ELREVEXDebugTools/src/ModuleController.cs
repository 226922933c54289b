/*
 * Controller resolved and run by DebugModule; Run's body is empty, so nothing happens.
 */
namespace ELREVEX.DebugTools
{
    public class ModuleController
    {

        public void Run()
        {
        }
    }
}
