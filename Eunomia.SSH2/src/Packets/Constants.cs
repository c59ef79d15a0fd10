/*
 * Message numbers, kept as ints. Every value fits in a byte, so they serve in byte arrays and in
 * switches on a message's first byte. Connection and Channel route messages by ranges of these
 * numbers, so their order matters.
 */
using System;

namespace Eunomia.SSH2.Packets {
/// <summary>
/// SSH-2 message numbers (RFC 4250, section 4.1).
/// </summary>
public class Constants {
	public const int SSH_MSG_DISCONNECT=1;
	public const int SSH_MSG_IGNORE=2;
	public const int SSH_MSG_UNIMPLEMENTED=3;
	public const int SSH_MSG_DEBUG=4;
	public const int SSH_MSG_SERVICE_REQUEST=5;
	public const int SSH_MSG_SERVICE_ACCEPT=6;
	public const int SSH_MSG_KEXINIT=20;
	public const int SSH_MSG_NEWKEYS=21;
	public const int SSH_MSG_KEXDH_INIT=30;
	public const int SSH_MSG_KEXDH_REPLY=31;
	/// <summary>
	/// 30 and 31 mean different messages under plain and group-exchange Diffie-Hellman; the
	/// negotiated key exchange decides which applies.
	/// </summary>
	public const int SSH_MSG_KEX_DH_GEX_REQUEST_OLD=30;
	public const int SSH_MSG_KEX_DH_GEX_GROUP=31;
	public const int SSH_MSG_KEX_DH_GEX_INIT=32;
	public const int SSH_MSG_KEX_DH_GEX_REPLY=33;
	public const int SSH_MSG_KEX_DH_GEX_REQUEST=34;
	/// <summary>
	/// Connection queues 50 up to but not including 80, plus SERVICE_ACCEPT, for the authentication
	/// code.
	/// </summary>
	public const int SSH_MSG_USERAUTH_REQUEST=50;
	public const int SSH_MSG_USERAUTH_SUCCESS=52;
	public const int SSH_MSG_USERAUTH_BANNER=53;
	public const int SSH_MSG_GLOBAL_REQUEST=80;
	public const int SSH_MSG_REQUEST_SUCCESS=81;
	public const int SSH_MSG_REQUEST_FAILURE=82;
	public const int SSH_MSG_CHANNEL_OPEN=90;
	/// <summary>
	/// Messages 91 to 100 carry the recipient channel first, and Connection hands this whole range
	/// to the channel with that id.
	/// </summary>
	public const int SSH_MSG_CHANNEL_OPEN_CONFIRMATION=91;
	public const int SSH_MSG_CHANNEL_OPEN_FAILURE=92;
	public const int SSH_MSG_CHANNEL_WINDOW_ADJUST=93;
	public const int SSH_MSG_CHANNEL_DATA=94;
	public const int SSH_MSG_CHANNEL_EXTENDED_DATA=95;
	public const int SSH_MSG_CHANNEL_EOF=96;
	public const int SSH_MSG_CHANNEL_CLOSE=97;
	public const int SSH_MSG_CHANNEL_REQUEST=98;
	public const int SSH_MSG_CHANNEL_SUCCESS=99;
	public const int SSH_MSG_CHANNEL_FAILURE=100;
}
}
