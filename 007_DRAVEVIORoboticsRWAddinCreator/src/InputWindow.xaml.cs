/*
 * Shows a modal prompt with a caption, instruction, text and preset value, and hands back the
 * typed text; the window icon is removed once the window's handle exists.
 */
using System;
using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Asks for one name; callers read InputValue after ShowDialog returns true.
    /// </summary>
    public partial class InputWindow : Window
    {
        public InputWindow(string caption, string instructionText, string text, string defaultValue)
        {
            InitializeComponent();
            Title = caption;
            InstructionText.Text = instructionText;
            DisplayText.Text = text;
            Input.Text = defaultValue;
        }

        public string InputValue
        {
            get { return Input.Text; }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// Selecting everything first lets typing replace the preset default at once.
        /// </summary>
        private void Input_Loaded(object sender, RoutedEventArgs e)
        {
            Input.SelectAll();
            Input.Focus();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult true makes ShowDialog return true; closing the window any other
            // way makes it return false.
            DialogResult = true;
            Close();
        }
    }
}
