/*
 * Shows a modal message dialog with a title, message text, a text box and up to three configurable
 * buttons, and returns the text box contents when it closes. The caller passes nested Button
 * models whose Content, Action and Visibility describe each button. ShowDialog stores these
 * models, points each on-screen button's DataContext at its model and blocks until the window
 * closes. Clicking a button records which one was pressed in messageBoxResult and runs its Action.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveLix.Windows;

#nullable disable

public partial class Window_InputBox2 : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Inside this class, this nested enum hides System.Windows.MessageBoxResult. The value none
    /// means no button was clicked before the window closed.
    /// </summary>
    public enum MessageBoxResult
    {
        none,
        button1, button2, button3
    }
    internal MessageBoxResult messageBoxResult = MessageBoxResult.none;
    public Window_InputBox2()
    {
        InitializeComponent();
        DataContext = this;
        // Caps the window at 80% of the size returned by GetScreenSize in each direction. For
        // example, 1920×1080 gives at most 1536×864.
        Size cs = PrivateFunction.GetScreenSize();
        MaxWidth = cs.Width * 0.8;
        MaxHeight = cs.Height * 0.8;
    }
    /// <summary>
    /// With no owner, the window is shown in the taskbar. The return value is read only after the
    /// blocking ShowDialog call returns, so it is TextBox_Text at close, which is null unless
    /// something set it.
    /// </summary>
    public string ShowDialog(Window Owner, string Window_Title, string MessageText, Button button1, Button button2, Button button3)
    {
        if (Owner != null) this.Owner = Owner; else this.ShowInTaskbar = true;
        this.Window_Title = Window_Title;
        this.MessageText = MessageText;
        this.button1 = button1;
        this.button2 = button2;
        this.button3 = button3;
        // Each control gets its own model as DataContext instead of the window, so any bindings on
        // that control resolve against that model's properties.
        Button1.DataContext = button1;
        Button2.DataContext = button2;
        Button3.DataContext = button3;
        ShowDialog();
        return TextBox_Text;
    }


    /// <summary>
    /// The click handlers neither close the window nor set DialogResult. They only record the
    /// choice and run the model's Action, which is skipped when null. The model itself must not be
    /// null, because its Action is read directly.
    /// </summary>
    private void Button1_Click(object sender, RoutedEventArgs e)
    {
        messageBoxResult = MessageBoxResult.button1;
        button1.Action?.Invoke();
    }

    private void Button2_Click(object sender, RoutedEventArgs e)
    {
        messageBoxResult = MessageBoxResult.button2;
        button2.Action?.Invoke();
    }

    private void Button3_Click(object sender, RoutedEventArgs e)
    {
        messageBoxResult = MessageBoxResult.button3;
        button3.Action?.Invoke();
    }

    private string windowTitle;
    public string Window_Title
    {
        get => windowTitle;
        set
        {
            if (string.Equals(windowTitle, value, StringComparison.Ordinal)) return;
            windowTitle = value;
            OnPropertyChanged(nameof(Window_Title));
        }
    }
    private string messageText;
    public string MessageText
    {
        get => messageText;
        set
        {
            if (string.Equals(messageText, value, StringComparison.Ordinal)) return;
            messageText = value;
            OnPropertyChanged(nameof(MessageText));
        }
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
    private Visibility textBoxVisibility;
    public Visibility TextBox_Visibility
    {
        get => textBoxVisibility;
        set
        {
            if (textBoxVisibility == value) return;
            textBoxVisibility = value;
            OnPropertyChanged(nameof(TextBox_Visibility));
        }
    }
    private bool checkBoxIsChecked;
    public bool CheckBoxIsChecked
    {
        get => checkBoxIsChecked;
        set
        {
            if (checkBoxIsChecked == value) return;
            checkBoxIsChecked = value;
            OnPropertyChanged(nameof(CheckBoxIsChecked));
        }
    }
    private string checkBoxText;
    public string CheckBoxText
    {
        get => checkBoxText;
        set
        {
            if (string.Equals(checkBoxText, value, StringComparison.Ordinal)) return;
            checkBoxText = value;
            OnPropertyChanged(nameof(CheckBoxText));
        }
    }
    /// <summary>
    /// Defaults to a new model whose Visibility is Visible, the enum's zero value, and whose
    /// Content and Action are null.
    /// </summary>
    private Button button1Field = new Button();
    public Button button1
    {
        get => button1Field;
        set
        {
            // Equals compares references here, because the nested Button does not override Equals.
            if (Equals(button1Field, value)) return;
            button1Field = value;
            OnPropertyChanged(nameof(button1));
        }
    }
    private Button button2Field = new Button();
    public Button button2
    {
        get => button2Field;
        set
        {
            if (Equals(button2Field, value)) return;
            button2Field = value;
            OnPropertyChanged(nameof(button2));
        }
    }
    private Button button3Field = new Button();
    public Button button3
    {
        get => button3Field;
        set
        {
            if (Equals(button3Field, value)) return;
            button3Field = value;
            OnPropertyChanged(nameof(button3));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Observable description of one dialog button. Action is compared with delegate equality, so
    /// assigning the same method on the same target again raises no change notification.
    /// </summary>
    public class Button : INotifyPropertyChanged
    {
        private string content;
        public string Content
        {
            get => content;
            set
            {
                if (string.Equals(content, value, StringComparison.Ordinal)) return;
                content = value;
                OnPropertyChanged(nameof(Content));
            }
        }
        private Action action;
        public Action Action
        {
            get => action;
            set
            {
                if (Equals(action, value)) return;
                action = value;
                OnPropertyChanged(nameof(Action));
            }
        }
        private Visibility visibility;
        public Visibility Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value) return;
                visibility = value;
                OnPropertyChanged(nameof(Visibility));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }
}
