// Stand-in of the POS front's licence server, which cannot be had here: it refuses every module.
namespace Resto.Front.Host
{
    public static class LicenseServer
    {
        public static bool IsModuleLicensed(int moduleId)
        {
            return false;
        }
    }
}
