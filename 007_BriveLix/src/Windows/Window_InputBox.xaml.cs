/*
 * Shows a single-line text prompt and returns the entered text, either through OutputString after
 * the dialog closes or through delegates the caller passes in. One constructor takes custom button
 * captions and callbacks and sets Mode to 1. The other uses localized Save and Cancel captions and
 * leaves Mode at 0. Every displayed value is a property that raises PropertyChanged, and
 * DataContext is the window itself, so bound controls read these properties.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveLix.Windows;

#nullable disable

public partial class Window_InputBox : Window, INotifyPropertyChanged
{
    private string outputString;
    public string OutputString
    {
        get => outputString;
        private set
        {
            if (string.Equals(outputString, value, StringComparison.Ordinal)) return;
            outputString = value;
            OnPropertyChanged(nameof(OutputString));
        }
    }
    /// <summary>
    /// These are used only when Mode is 1. button1 gets the text as its single argument through
    /// DynamicInvoke, and button2 is called with no arguments, so their signatures must match or
    /// the call throws.
    /// </summary>
    readonly Delegate button1;
    readonly Delegate button2;
    readonly byte Mode = 0;
    /// <summary>
    /// DataContext and the bound properties are set before InitializeComponent, so the controls
    /// already see the starting text and captions when they are created.
    /// </summary>
    public Window_InputBox(string Title, string textboxtext, string Text_Button1, string Text_Button2, Delegate button1, Delegate button2 = null)
    {
        DataContext = this;
        OutputString = textboxtext;
        TextBox_Text = textboxtext;
        Save = Text_Button1;
        Cancel = Text_Button2;
        InitializeComponent();
        WindowTitle = Title;
        Mode = 1;
        this.button1 = button1;
        this.button2 = button2;
    }
    public Window_InputBox(string Title, string textboxtext)
    {
        DataContext = this;
        OutputString = textboxtext;
        TextBox_Text = textboxtext;
        Save = LocalizeHelper.GetLocalizedValue<string>("Save");
        Cancel = LocalizeHelper.GetLocalizedValue<string>("Cancel");
        InitializeComponent();
        WindowTitle = Title;
    }

    /// <summary>
    /// The edited text is copied into OutputString before any callback runs, so button1 receives
    /// the final value. WPF accepts DialogResult true only when the window was opened with
    /// ShowDialog.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        if (Mode == 1)
        {
            OutputString = TextBox_Text;
            button1?.DynamicInvoke(OutputString);
            DialogResult = true;
            Close();
            return;
        }
        OutputString = TextBox_Text;
        DialogResult = true;
        Close();
    }
    /// <summary>
    /// Closes without setting DialogResult, so a ShowDialog caller gets false and OutputString
    /// keeps the initial text.
    /// </summary>
    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
        if (Mode == 1)
        {
            button2?.DynamicInvoke();
            Close();
        }
        else
            Close();
    }

    private string textBoxText;
    public string TextBox_Text
    {
        get => textBoxText;
        set
        {
            if (string.Equals(textBoxText, value, StringComparison.Ordinal)) return;
            textBoxText = value;
            OnPropertyChanged(nameof(TextBox_Text));
        }
    }
    private string save;
    public string Save
    {
        get => save;
        set
        {
            if (string.Equals(save, value, StringComparison.Ordinal)) return;
            save = value;
            OnPropertyChanged(nameof(Save));
        }
    }
    private string cancel;
    public string Cancel
    {
        get => cancel;
        set
        {
            if (string.Equals(cancel, value, StringComparison.Ordinal)) return;
            cancel = value;
            OnPropertyChanged(nameof(Cancel));
        }
    }

    /// <summary>
    /// DragMove requires the left button to be held down, hence the check before it lets the user
    /// move the window.
    /// </summary>
    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }
    private string windowTitle;
    public string WindowTitle
    {
        get => windowTitle;
        set
        {
            if (string.Equals(windowTitle, value, StringComparison.Ordinal)) return;
            windowTitle = value;
            OnPropertyChanged(nameof(WindowTitle));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
