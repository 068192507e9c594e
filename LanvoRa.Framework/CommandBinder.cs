/*
 * Attached properties let XAML bind a button's click to a view-model method by name. Setting
 * Method binds Command to the element's DataContext through ReflectiveCommandConverter. Setting
 * Command wires Click, Loaded and Unloaded handlers and listens for CanExecuteChanged. A shared
 * static dictionary maps each tracked button to its command, and clicks and enable-state updates
 * look the command up there.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Windows.Data;

namespace LanvoRa.Framework
{
    public static class CommandBinder
    {
        /// <summary>
        /// The dictionary is static and shared by every button. An entry exists from when Command
        /// is set or the button loads until Unloaded fires or Command is cleared.
        /// </summary>
        private static Dictionary<ButtonBase, ICommand> commandForButton = new Dictionary<ButtonBase, ICommand>();

        public static readonly DependencyProperty MethodProperty = DependencyProperty.RegisterAttached(
      	        "Method", typeof(string), typeof(CommandBinder), new PropertyMetadata(MethodPropertyChanged));

	      public static string GetMethod(DependencyObject obj)
        {
            return (string)obj.GetValue(MethodProperty);
        }

        public static void SetMethod(DependencyObject obj, string value)
        {
            obj.SetValue(MethodProperty, value);
        }

        /// <summary>
        /// A null or empty name clears Command. Otherwise Command is bound, so it is rebuilt
        /// whenever the DataContext changes. Elements that are not a FrameworkElement are ignored.
        /// </summary>
        private static void MethodPropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement targetItem = obj as FrameworkElement;
            if (targetItem != null)
            {
                string methodName = e.NewValue as string;
                if (string.IsNullOrEmpty(methodName))
                {
                    targetItem.ClearValue(CommandProperty);
                }
                else
                {
                    // No Path is set, so the binding's source value is the DataContext itself, and
                    // the converter receives that as its value.
                    var binding = new Binding();
                    binding.Converter = new ReflectiveCommandConverter();
                    binding.ConverterParameter = methodName;
                    targetItem.SetBinding(CommandProperty, binding);
                }
            }
        }

        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(CommandBinder), new PropertyMetadata(CommandPropertyChanged));

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Only ButtonBase targets are wired. Each handler is removed before it is added, so a
        /// button is not subscribed twice when its command is replaced, for example when a new
        /// DataContext yields a new ReflectiveCommand.
        /// </summary>
        private static void CommandPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ICommand oldCommand = e.OldValue as ICommand;
            ICommand newCommand = e.NewValue as ICommand;

            ButtonBase button = obj as ButtonBase;
            if (button != null)
            {
                if (oldCommand != null)
                {
                    oldCommand.CanExecuteChanged -= Command_CanExecuteChanged;
                }

                if (newCommand != null)
                {
                    commandForButton[button] = newCommand;
                    button.Click -= ButtonBase_Click;
                    button.Click += ButtonBase_Click;
                    button.Loaded -= ButtonBase_Loaded;
                    button.Loaded += ButtonBase_Loaded;
                    button.Unloaded -= ButtonBase_Unloaded;
                    button.Unloaded += ButtonBase_Unloaded;
                    newCommand.CanExecuteChanged += Command_CanExecuteChanged;
                }
                else
                {
                    // With no command, the entry and the Click handler are removed. Loaded and
                    // Unloaded stay attached, and ButtonBase_Loaded then finds no command and does
                    // nothing.
                    commandForButton.Remove(button);
                    button.Click -= ButtonBase_Click;
                }
            }
        }

        /// <summary>
        /// CanExecute is checked again at click time with the current CommandParameter, so Execute
        /// runs only if it is allowed at that moment.
        /// </summary>
        private static void ButtonBase_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase buttonBase = (ButtonBase)sender;

            ICommand command;
            if (commandForButton.TryGetValue(buttonBase, out command))
            {
                object parameter = GetCommandParameter(buttonBase);
                if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }

        /// <summary>
        /// Restores the dictionary entry that Unloaded removed and refreshes IsEnabled, since
        /// CanExecuteChanged may have fired while the button was not tracked.
        /// </summary>
        private static void ButtonBase_Loaded(object sender, RoutedEventArgs e)
        {
            ButtonBase button = (ButtonBase)sender;
            ICommand command = GetCommand(button);
            if (command != null)
            {
                commandForButton[button] = command;
                button.IsEnabled = command.CanExecute(GetCommandParameter(button));
            }
        }

        private static void ButtonBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // Kept only while shown, so that a closed page can be released.
            commandForButton.Remove((ButtonBase)sender);
        }

        /// <summary>
        /// One command can serve several buttons, so every tracked button holding it is
        /// re-evaluated with its own parameter.
        /// </summary>
        static void Command_CanExecuteChanged(object sender, EventArgs e)
        {
            ICommand command = (ICommand)sender;
            foreach (KeyValuePair<ButtonBase, ICommand> keyValuePair in commandForButton)
            {
                if (keyValuePair.Value == command)
                {
                    ButtonBase button = keyValuePair.Key;
                    object parameter = GetCommandParameter(button);
                    button.IsEnabled = command.CanExecute(parameter);
                }
            }
        }

        /// <summary>
        /// Defaults to null, which is what CanExecute and Execute receive when no parameter is set.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached(
            "CommandParameter", typeof(object), typeof(CommandBinder), new PropertyMetadata(null));

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }
    }
}
