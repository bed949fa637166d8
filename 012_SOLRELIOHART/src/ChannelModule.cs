/*
 * Binds IChannel to the type named in the channel definition, which is resolved by name when Load
 * runs. It also binds the given connection properties as one constant NamedProperties instance.
 */
using SOLRELIO.Common;
using SOLRELIO.Network;
using DPI.Util;
using Ninject.Modules;
using System;
using System.ComponentModel.Design;
namespace SOLRELIO.HART
{
	public class ChannelModule : NinjectModule
	{
		private ChannelDefinition _ChannelDefinition;
		private NamedProperties _ConnectionProperties;
		/// <summary>
		/// Both arguments are checked here, so a null definition or an empty property set fails at
		/// construction rather than at Load.
		/// </summary>
		public ChannelModule(ChannelDefinition channelDefinition, NamedProperties connectionProperties)
		{
			Guard.ArgumentNotNull(channelDefinition, "channelDefinition");
			Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
			this._ChannelDefinition = channelDefinition;
			this._ConnectionProperties = connectionProperties;
		}
		public override void Load()
		{
			Type type = TypeLoader.LoadType(this._ChannelDefinition.Type);
			base.Bind<IChannel>().To(type);
			base.Bind<NamedProperties>().ToConstant(this._ConnectionProperties);
		}
	}
}
