/*
 * Holds the Dropbox token info for a destination configuration. Reading TokenInfo creates an empty
 * DropboxTokenInfo the first time, so the getter always returns an object. Assigning a different
 * token object raises PropertyChanged, and Clone builds a new instance around a clone of the
 * current token.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using DorneDex.Destination.Dropbox.Annotations;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Dropbox.Impl
{
  public class DropboxAccessInfo : IDestinationAccessInfo, INotifyPropertyChanged, ICloneable
  {

    #region json
    private volatile DropboxTokenInfo _tokenInfo;

    public DropboxAccessInfo()
    {
      _syncRoot = new object();
    }

    public DropboxAccessInfo(DropboxTokenInfo tokenInfo)
      : this()
    {
      _tokenInfo = tokenInfo;
    }

    private readonly object _syncRoot;

    [XmlElement("TokenInfo")]
    public DropboxTokenInfo TokenInfo
    {
      get
      {
        // Double-checked locking: the volatile field lets the unlocked check see a value another
        // thread stored, and the second check inside the lock stops two threads from each creating
        // a token.
        if (_tokenInfo == null)
        {
          lock (_syncRoot)
          {
            if (_tokenInfo == null)
            {
              _tokenInfo = new DropboxTokenInfo();
            }
          }
        }

        return _tokenInfo;
      }
      set
      {
        if (!ReferenceEquals(_tokenInfo, value))
        {
          _tokenInfo = value;
          RaisePropertyChanged("TokenInfo");
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
      // The handler is copied to a local first, so a subscriber removed between the null check and
      // the call cannot cause a null invocation.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public object Clone()
    {
      return new DropboxAccessInfo(TokenInfo.Clone() as DropboxTokenInfo);
    }

    #endregion
  }
}
