using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Loads every plug-in of the output folder as the host does.</summary>
    public static class Host
    {
        public static PluginHost Load()
        {
            var host = new PluginHost();
            host.Load(Directory.GetFiles(AppContext.BaseDirectory, "*Plugins.*.dll").Select(Assembly.LoadFrom));
            return host;
        }

        public static T Retriever<T>() => Load().Container.GetAllInstances<ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.IDocumentRetreiver>().OfType<T>().Single();

        /// <summary>What the code under test writes to the error log while <paramref name="action"/> runs.</summary>
        public static string ErrorLog(Action action)
        {
            var log = new StringWriter();
            var saved = Console.Error;
            Console.SetError(log);
            try { action(); } finally { Console.SetError(saved); }
            return log.ToString();
        }
    }
}
