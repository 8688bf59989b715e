/*
 * Turns a value into display text by looking it up in the string resources, falling back to its
 * invariant-culture text.
 */
using System;
using System.Globalization;

namespace Net.Tortevik.DorneDex.Client.Resources.Data
{
  public static class EnumExt
  {
    public static string GetName<T>( this T value )
      where T : struct, IConvertible, IComparable
    {
      // For an enum value Color.Red the key becomes "Enum_Color_Red".
      string stringKey = String.Format( "Enum_{0}_{1}",
                                        value.GetType().Name,
                                        value );

      string stringValue = Strings.ResourceManager.GetString( stringKey );

      if( string.IsNullOrEmpty( stringValue ) )
      {
        stringValue = value.ToString( CultureInfo.InvariantCulture );
      }

      return stringValue;
    }
  }
}
