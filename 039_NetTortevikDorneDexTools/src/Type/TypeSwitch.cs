/*
 * Maps exact runtime types to handlers through chained Case calls, then Switch runs the matching
 * handler or an optional default.
 */
using System;
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Tools.Type
{
  public class TypeSwitch
  {
    private readonly Dictionary<System.Type, Action<object>> _matches = new Dictionary<System.Type, Action<object>>();

    public TypeSwitch Case<T>( Action<T> action ) {
      // Registering the same T twice throws ArgumentException.
      _matches.Add( typeof ( T ), x => action( (T) x ) );
      return this;
    }

    public void Switch( object x, Action<object> defAction = null ) {
      // The lookup matches the exact type only, so a subclass of a registered type falls to the
      // default, and a null x throws.
      if ( _matches.TryGetValue( x.GetType(), out var action ) ) {
        action( x );
      } else {
        if ( defAction != null ) {
          defAction( x );
        }
      }
    }

    public static TypeSwitch Create() {
      return new TypeSwitch();
    }
  }
}
