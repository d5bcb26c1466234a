// Stand-in for Windows Management Instrumentation (WMI): a WMI class and its instances.
namespace System.Management
{
    public class ManagementClass
    {
        readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(ManagementRepository.Instances(className));
        }
    }
}
