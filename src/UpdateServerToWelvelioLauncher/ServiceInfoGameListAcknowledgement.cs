using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to ServiceInfoGameListRequest. The launcher only reads it off the wire and uses none of
	/// its fields, so none are declared; any the server sends are kept in the extension object.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="ServiceInfoGameListAcknowledgement")]
	public  class ServiceInfoGameListAcknowledgement : IExtensible
	{
		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
