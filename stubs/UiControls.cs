// Stand-in for the maker's UI controls (message boxes, the options dialog) and input devices (CCTV
// keyboards, joysticks). It is not the real library: a plain stand-in on WPF's own MessageBox and
// Window, holding only what the workspace calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lantedor.Workspace.Interfaces.Options;
using Lantedor.Workspace.Options;
using Microsoft.Win32;

namespace Lantedor.Windows.Controls
{
    public enum EmoMessageBoxImage
    {
        Information,
        Warning,
        Error
    }

    public enum EmoMessageBoxInput
    {
        Ok,
        Cancel
    }

    public class EmoMessageBoxResult
    {
        public EmoMessageBoxInput Input { get; set; }

        public bool IsOptionalChecked { get; set; }
    }

    /// <summary>
    /// Message boxes on WPF's MessageBox: it has no optional check box and does not time out.
    /// </summary>
    public static class EmoMessageBox
    {
        public static void Show(string message, string details, string title, EmoMessageBoxImage image)
        {
            MessageBox.Show(Join(message, details), title, MessageBoxButton.OK, ToImage(image));
        }

        public static EmoMessageBoxResult Show(string message, string optionalMessage, string buttonTitle, string title,
            EmoMessageBoxImage image, EmoMessageBoxInput defaultInput)
        {
            return Ask(message, title, image, defaultInput);
        }

        public static EmoMessageBoxResult Show(string message, string title, string optionalMessage, string okTitle, string details,
            string cancelTitle, EmoMessageBoxImage image, EmoMessageBoxInput defaultInput, TimeSpan timeout)
        {
            return Ask(Join(message, details), title, image, defaultInput);
        }

        private static MessageBoxImage ToImage(EmoMessageBoxImage image)
        {
            switch (image)
            {
                case EmoMessageBoxImage.Warning:
                    return MessageBoxImage.Warning;
                case EmoMessageBoxImage.Error:
                    return MessageBoxImage.Error;
                default:
                    return MessageBoxImage.Information;
            }
        }

        private static EmoMessageBoxResult Ask(string message, string title, EmoMessageBoxImage image, EmoMessageBoxInput defaultInput)
        {
            var answer = MessageBox.Show(message, title, MessageBoxButton.OKCancel, ToImage(image),
                defaultInput == EmoMessageBoxInput.Ok ? MessageBoxResult.OK : MessageBoxResult.Cancel);
            return new EmoMessageBoxResult { Input = answer == MessageBoxResult.OK ? EmoMessageBoxInput.Ok : EmoMessageBoxInput.Cancel };
        }

        private static string Join(string message, string details)
        {
            return string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + details;
        }
    }
}

namespace Lantedor.Windows.Controls.Options
{
    public class ImportingDoneEventArgs : EventArgs
    {
        public ImportingDoneEventArgs(IImportOutcome importOutcome)
        {
            ImportOutcome = importOutcome;
        }

        public IImportOutcome ImportOutcome { get; private set; }
    }

    /// <summary>
    /// The options dialog: a list of the option pages the user may see, and an import of an
    /// options file.
    /// </summary>
    public class OptionsDlg : Window, IDisposable
    {
        private readonly ListBox m_pages = new ListBox();
        private Lantedor.Workspace.Workspace m_workspace;
        private List<string> m_allowedOptionNames;

        public OptionsDlg()
        {
            Width = 480;
            Height = 360;

            var import = new Button { Content = "Import..." };
            import.Click += (sender, e) => ImportOptions();
            var panel = new DockPanel();
            DockPanel.SetDock(import, Dock.Bottom);
            panel.Children.Add(import);
            panel.Children.Add(m_pages);
            Content = panel;
        }

        public event EventHandler<ImportingDoneEventArgs> ImportingDone;

        /// <summary>
        /// Shows the pages named in allowedOptionNames, or every page when it is null.
        /// </summary>
        public void Initialize(Lantedor.Workspace.Workspace workspace, List<string> allowedOptionNames, string selectedOptionName)
        {
            m_workspace = workspace;
            m_allowedOptionNames = allowedOptionNames;
            Title = selectedOptionName;
            RefreshExtensions();
            SetCurrentExtension(selectedOptionName);
        }

        public void SetCurrentExtension(string internalName)
        {
            m_pages.SelectedItem = internalName;
        }

        public void RefreshExtensions()
        {
            var selected = m_pages.SelectedItem;
            m_pages.ItemsSource = m_workspace.Options
                .Select(x => x.InternalName)
                .Where(x => m_allowedOptionNames == null || m_allowedOptionNames.Contains(x))
                .ToList();
            m_pages.SelectedItem = selected;
        }

        public void CenterInOwnerScreen(bool activate)
        {
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            ShowActivated = activate;
        }

        public void Cancel()
        {
            if (IsVisible)
            {
                Close();
            }
        }

        /// <summary>
        /// Closes it for good: the workspace no longer shows it.
        /// </summary>
        public void Dispose()
        {
            m_workspace = null;
            Close();
        }

        /// <summary>
        /// While it is the workspace's dialog, closing hides it, so that it can be shown again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (m_workspace != null)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// Imports the chosen options file into the workspace's options, every persistence kind,
        /// and tells the outcome.
        /// </summary>
        private void ImportOptions()
        {
            var fileDialog = new OpenFileDialog { Filter = "Options (*.xml)|*.xml|All files (*.*)|*.*" };
            if (fileDialog.ShowDialog(this) != true)
                return;

            var options = (OptionsCollection)m_workspace.Options;
            var outcome = options.Import(File.ReadAllText(fileDialog.FileName), OptionsCollection.s_persistenceKinds, options, out _);
            ImportingDone?.Invoke(this, new ImportingDoneEventArgs(outcome));
        }
    }
}

namespace Lantedor.Windows.Data.Input
{
    /// <summary>
    /// A key of a CCTV keyboard, with its number.
    /// </summary>
    public class CctvKeyboardEventArgs : InputEventArgs
    {
        public CctvKeyboardEventArgs(InputDevice inputDevice, int timestamp, int argument)
            : base(inputDevice, timestamp)
        {
            Argument = argument;
        }

        public int Argument { get; private set; }
    }

    /// <summary>
    /// A joystick move, with its speed.
    /// </summary>
    public class JoystickEventArgs : InputEventArgs
    {
        public JoystickEventArgs(InputDevice inputDevice, int timestamp, int speed)
            : base(inputDevice, timestamp)
        {
            Speed = speed;
        }

        public int Speed { get; private set; }
    }

    public static class InputEventArgsExtensions
    {
        /// <summary>
        /// A key is a transition down when pressed; other input is.
        /// </summary>
        public static bool IsTransitionDown(this InputEventArgs args)
        {
            return !(args is KeyEventArgs key) || key.IsDown;
        }
    }
}
