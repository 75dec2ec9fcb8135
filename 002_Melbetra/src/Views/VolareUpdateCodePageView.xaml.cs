/*
 * Declares the Xamarin.Forms page that the ViewFor attribute pairs with the Volare update-code
 * view model type. Its controls are defined in the matching XAML half of this partial class, and
 * the only code here is a constructor that loads them.
 */
#pragma warning disable CS0234
#pragma warning disable CS0105
#pragma warning disable CS0108
#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable CS1591
#pragma warning disable CS8669
namespace Melbetra.Views {
    using Nostromo;
    using System.Diagnostics.CodeAnalysis;
    using System.Net.Http;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;
    using Autofac;
    using FFImageLoading.Forms;
    using Melbetra;
    using Melbetra.Components;
    using Melbetra.Services;
    using Melbetra.ViewModels;
    using MvvmHelpers;
    using Nostromo;
    using Nostromo.Extensions;
    using Nostromo.Helpers;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using XFPINView;
    
    
    [Nostromo.ViewForAttribute(typeof(Melbetra.ViewModels.Volare.VolareUpdateCodePageViewModel))]
    public partial class VolareUpdateCodePageView : Melbetra.ViewPage {
        
        public VolareUpdateCodePageView() {
            // Builds the controls declared in the XAML. Any code touching a named element must run
            // after this call, or that field is still null.
            InitializeComponent();
        }
    }
}
