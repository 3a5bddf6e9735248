// Stand-in of the POS front's plug-in API (Resto.Front.Api.V5): only what the plug-in calls.
using System;

namespace Resto.Front.Api.V5.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}
