/*
 * Checks that the app's view activator can build, as a Page, the view for every view model type
 * named by a ViewFor attribute in the app's assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nostromo;
using Nostromo.Interfaces;
using Xamarin.Forms;
using Xunit;

namespace Melbetra.Tests
{
    public class PagesTests
    {
        [Fact]
        public void NostromoBuildsThePageOfEveryViewModel()
        {
            using var harness = new Harness();
            harness.WaitFor<Views.ScegliAziendaPage>();
            var viewModels = typeof(App).Assembly.GetTypes()
                .Select(t => t.GetCustomAttribute<ViewForAttribute>()?.ViewModelType)
                .Where(t => t != null)
                .Distinct()
                .ToList();
            // A lower count means the reflection scan found few attributes, so the test would pass
            // while checking almost nothing.
            Assert.True(viewModels.Count > 60);
            // The booking summary's forms read the stored trip when they are built.
            harness.Run(() => Container.Default.Resolve<Melbetra.Interfaces.IViaggioPersistence>().SaveViaggio(new ViaggiModel { TD = (int)Interfaces.BookingMode.Transfer }));
            var failures = new List<string>();
            foreach (Type viewModel in viewModels)
            {
                harness.Run(() =>
                {
                    try
                    {
                        Type view = Container.Default.Resolve<IPlatformViewActivator>().GetViewTypeForModel(viewModel);
                        Assert.IsAssignableFrom<Page>(Activator.CreateInstance(view));
                    }
                    catch (Exception e)
                    {
                        // Failures are gathered so one run reports every broken page, and the base
                        // exception is taken because Activator.CreateInstance wraps a
                        // constructor's exception in a TargetInvocationException.
                        failures.Add($"{viewModel.Name}: {e.GetBaseException()}");
                    }
                });
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }
    }
}
