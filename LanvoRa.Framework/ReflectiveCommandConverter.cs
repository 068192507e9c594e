/*
 * Turns a data context into a ReflectiveCommand for the method named by the converter parameter.
 * It finds an optional guard method and change event by a naming rule.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Reflection;

using System.ComponentModel;
using System.Globalization;

namespace LanvoRa.Framework
{
    internal class ReflectiveCommandConverter: IValueConverter
    {
  	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
	    {
     	    string methodName = (string)parameter;
    		// In a design tool, or when there is no data context, the property is left unset.
    		if (value != null && !DesignerProperties.IsInDesignTool)
    		{
  			    Type valueType = value.GetType();
  			    MethodInfo methodInfo = valueType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
  			    // For the parameter Save, this looks up CanSave and the CanSaveChanged event. Any
  			    // that are absent are passed as null.
  			    MethodInfo canExecuteMethodInfo = valueType.GetMethod("Can" + methodName, BindingFlags.Public | BindingFlags.Instance);
  			    EventInfo canExecuteChanged = valueType.GetEvent("Can" + methodName + "Changed", BindingFlags.Public | BindingFlags.Instance);
  			    return new ReflectiveCommand(value, methodInfo, canExecuteMethodInfo, canExecuteChanged);
    		}
    		return DependencyProperty.UnsetValue;
    	}
	    public object ConvertBack(object value, Type targetType, object parameter, 
	        CultureInfo culture) 
	    {
     		// The binding is one-way, and converting back throws.
     		throw new NotImplementedException(); 
    	}
    }
}
