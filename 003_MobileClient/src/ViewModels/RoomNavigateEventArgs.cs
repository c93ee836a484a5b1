/*
 * Carries the room view model to open when a room navigation event is raised.
 */
using System;

namespace MobileClient.ViewModels
{
	public class RoomNavigateEventArgs : EventArgs
    {
        public RoomNavigateEventArgs(RoomViewModel viewModel)
        {
            RoomViewModel = viewModel;
        }

        public RoomViewModel RoomViewModel { get; }
    }
}
