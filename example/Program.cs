/*
 * Drives the library from a console: one MEF container, built from the assembly of AppLibManager
 * and that of ConsoleLogger, supplies the IApplicationInit and IAppLibManager exports.
 * Initialization runs to the end, including the waited non-critical task, before the manager's
 * set-up calls and the printing of its applications, web links and store entries. Command-line ids
 * are looked up last.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using BrimerelFisher.UXLibrary.Common.Logging;
using BrimerelFisher.Xcalibur.AppLibManager;
using BrimerelFisher.Xcalibur.AppLibrary;
using BrimerelFisher.Xcalibur.Service.Contract;
using BrimerelFisher.Xcalibur.Service.Contract.Application;

namespace ExampleHost
{
    /// <summary>
    /// Does the host program's part: composes the library with the host's stand-ins, starts it,
    /// sets up the home page and prints what the library gives; then looks up each id given.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The second catalog supplies the ILogger export that RegistryData's importing
            // constructor requires.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(AppLibManager).Assembly),
                                               new AssemblyCatalog(typeof(ConsoleLogger).Assembly));
            // Disposing the container at the end of the block also disposes the disposable parts
            // it created.
            using (var container = new CompositionContainer(catalog))
            {
                var model = new SystemModel();
                // Set before the model reaches the initializers, so any of them that reads it sees
                // true.
                model.ClientFeatures.EnableXAppStoreAutoUpdate = true;
                var applicationInit = container.GetExportedValue<IApplicationInit>();
                applicationInit.InitCritical(model);
                // Wait blocks until the task ends and rethrows a failure wrapped in an
                // AggregateException.
                applicationInit.InitNonCritical(model).Wait();

                var manager = container.GetExportedValue<IAppLibManager>();
                manager.SetupAcquireXHomePageItems();
                manager.SetUpGatesHeadChevron();

                Console.WriteLine("Applications:");
                foreach (var app in manager.AppBaseInfo.AppLibBaseInfos)
                {
                    var items = string.Join(", ", app.ExpandItems.Select(x => x.Id + " " + x.Name));
                    // Alignments -6 and -24 pad Id and Name on the right to 6 and 24 characters;
                    // longer values are not cut.
                    Console.WriteLine($"  {app.Id,-6} {app.Name,-24} shown={app.ShowIt} upgrade={app.Upgrade} path={app.AppPath} [{items}]");
                }

                Console.WriteLine("Web links:");
                foreach (var link in manager.AppBaseInfo.AppWebBaseInfos)
                {
                    Console.WriteLine($"  {link.Id,-6} {link.Name,-24} {link.AppPath}");
                }

                Console.WriteLine("App store:");
                foreach (var entry in manager.AppStoreBaseInfos)
                {
                    Console.WriteLine($"  {entry.Id,-6} {entry.Name,-24} installed={entry.Installed} upgrade={entry.Upgrade}");
                }

                foreach (var id in args)
                {
                    // Each argument gets a fresh, empty LastRunData; a null result prints as not
                    // found.
                    var info = manager.GetAppInfoByAppId(id, new LastRunData());
                    Console.WriteLine(info == null
                        ? $"{id}: not found"
                        : $"{id}: {info.ApplicationId} {info.DisplayName} installed={info.IsInstalled} parent={info.ParentName} path={info.ApplicationPath}");
                }
            }
        }
    }
}
