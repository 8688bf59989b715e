using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PRINORA.Channel.Contract.Tools
{
	/// <summary>
	/// One duplex channel to a service of the product, opened on first use and opened again once
	/// it faulted or closed. <see cref="RunF{T}"/> and <see cref="RunA"/> make one call on it; a
	/// failed call aborts the channel, so the next call opens a new one, and the error goes to
	/// the caller.
	/// </summary>
	public class ChannelHandler<TService> : IDisposable where TService : class
	{
		private readonly object _syncRoot = new object();
		private readonly Func<Binding> _binding;
		private readonly string _address;
		private readonly object _callback;
		private DuplexChannelFactory<TService> _factory;
		private TService _channel;

		public ChannelHandler(object callback, Func<Binding> binding, string address)
		{
			_callback = callback ?? throw new ArgumentNullException(nameof(callback));
			_binding = binding ?? throw new ArgumentNullException(nameof(binding));
			_address = address ?? throw new ArgumentNullException(nameof(address));
		}

		/// <summary>Raised once a new channel is open, before the call that needed it.</summary>
		public event EventHandler<TService> Opened;

		public bool IsOpened
		{
			get
			{
				lock (_syncRoot)
				{
					return _channel is ICommunicationObject c && c.State == CommunicationState.Opened;
				}
			}
		}

		/// <summary>The open channel itself (opened if needed), for a caller that handles a failure alone.</summary>
		public TService ClientService => GetChannel();

		public TResult RunF<TResult>(Func<TService, TResult> call)
		{
			var channel = GetChannel();
			try
			{
				return call(channel);
			}
			catch (Exception)
			{
				Abort(channel);
				throw;
			}
		}

		public void RunA(Action<TService> call)
		{
			RunF<object>(s => { call(s); return null; });
		}

		private TService GetChannel()
		{
			TService opened = null;
			TService channel;
			lock (_syncRoot)
			{
				if (!(_channel is ICommunicationObject c) || c.State != CommunicationState.Opened)
				{
					if (_channel != null)
					{
						Abort(_channel);
					}
					if (_factory == null || _factory.State != CommunicationState.Opened && _factory.State != CommunicationState.Created)
					{
						_factory?.Abort();
						_factory = new DuplexChannelFactory<TService>(new InstanceContext(_callback), _binding(), new EndpointAddress(_address));
					}
					_channel = _factory.CreateChannel();
					((ICommunicationObject)_channel).Open();
					opened = _channel;
				}
				channel = _channel;
			}
			if (opened != null)
			{
				Opened?.Invoke(this, opened);
			}
			return channel;
		}

		private void Abort(TService channel)
		{
			lock (_syncRoot)
			{
				(channel as ICommunicationObject)?.Abort();
				if (ReferenceEquals(channel, _channel))
				{
					_channel = null;
				}
			}
		}

		public void Dispose()
		{
			lock (_syncRoot)
			{
				if (_channel is ICommunicationObject c)
				{
					try
					{
						if (c.State == CommunicationState.Opened) c.Close(); else c.Abort();
					}
					catch (Exception)
					{
						c.Abort();
					}
				}
				_channel = null;
				_factory?.Abort();
				_factory = null;
			}
		}
	}
}
