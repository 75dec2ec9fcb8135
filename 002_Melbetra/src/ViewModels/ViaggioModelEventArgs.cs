/*
 * Event arguments that carry a single ViaggiModel to event subscribers.
 */
using System;

namespace Melbetra.ViewModels
{
    public class ViaggioModelEventArgs : EventArgs
    {
        public ViaggiModel Viaggio { get; set; }
    }
}
