/*
 * Holds one front-page entry: a title, description and image with a command. The command runs the
 * supplied action. Values are fixed at construction, and the entry always reports itself as
 * enabled.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace TopDown.Viewer.Shared
{
    public class FrontPageAction : IFrontPageAction
    {
        public FrontPageAction(string title, string description, ImageSource imageSource, Action action)
        {
            Title = title;
            Description = description;
            ImageSource = imageSource;
            // RelayCommand wraps the action so that a bound button can run it.
            ExecuteCommand = new RelayCommand(action);
        }

        public string Title { get; private set; }
        public string Description { get; private set; }
        public bool IsEnabled { get { return true; } }
        public ImageSource ImageSource { get; private set; }
        public ICommand ExecuteCommand { get; private set; }
    }
}
