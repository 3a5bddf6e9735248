// Stand-in of the POS front host's start: it finds the plug-in's class, reads its licence module
// and asks the licence server before it creates the plug-in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Attributes;

namespace Resto.Front.Host
{
    public static class Program
    {
        public static int Main()
        {
            var pluginType = Assembly.Load("LormeDor.Front.Plugins.SoltConnect").GetTypes()
                .Single(t => typeof(IFrontPlugin).IsAssignableFrom(t));
            var moduleId = pluginType.GetCustomAttribute<PluginLicenseModuleIdAttribute>().ModuleId;

            if (!LicenseServer.IsModuleLicensed(moduleId))
            {
                Console.WriteLine($"Module {moduleId} is not licensed: {pluginType.Name} is not started.");
                return 1;
            }

            new FrontHost(Path.Combine(AppContext.BaseDirectory, "data"));
            using (var plugin = (IFrontPlugin)Activator.CreateInstance(pluginType))
            {
                Console.ReadLine();
            }
            return 0;
        }
    }
}
