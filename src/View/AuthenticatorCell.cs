/*
 * Declares a list cell with three bindable string properties, Name, AccountNo and LogoUrl, that
 * items can bind to; the cell sets no View itself, so it shows nothing until content is given to
 * it elsewhere.
 */
using Xamarin.Forms;

namespace itoken.View
{
  /// <summary>
  /// authenticator cell.
  /// </summary>
  public class AuthenticatorCell : ViewCell
  {

    /// <summary>
    /// Each property defaults to an empty string, so an unbound cell's getter returns "" rather
    /// than null.
    /// </summary>
    public static readonly BindableProperty NameProperty =
    BindableProperty.Create(propertyName: "Name",
                            returnType: typeof(string),
                            declaringType: typeof(AuthenticatorCell),
                            defaultValue: "");

    public static readonly BindableProperty AccountNoProperty =
    BindableProperty.Create(propertyName: "AccountNo",
                            returnType: typeof(string),
                            declaringType: typeof(AuthenticatorCell),
                            defaultValue: "");
    public static readonly BindableProperty LogoUrlProperty =
    BindableProperty.Create(propertyName: "LogoUrl",
                            returnType: typeof(string),
                            declaringType: typeof(AuthenticatorCell),
                            defaultValue: "");

    /// <summary>
    /// These wrappers only forward to GetValue and SetValue, so bindings and change notification go
    /// through the BindableProperty, and the string cast holds because returnType is string.
    /// </summary>
    public string Name
    {
      get
      {
        return (string)GetValue(NameProperty);
      }
      set
      {
        SetValue(NameProperty, value);
      }
    }

    public string AccountNo
    {
      get
      {
        return (string)GetValue(AccountNoProperty);
      }
      set
      {
        SetValue(AccountNoProperty, value);
      }
    }

    public string LogoUrl
    {
      get
      {
        return (string)GetValue(LogoUrlProperty);
      }
      set
      {
        SetValue(LogoUrlProperty, value);
      }
    }
  }
}
