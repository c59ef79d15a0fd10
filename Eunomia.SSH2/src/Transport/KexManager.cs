using System;
using System.IO;

using Org.BouncyCastle.Security;

using Eunomia.SSH2.Crypto;
using Eunomia.SSH2.Crypto.Cipher;
using Eunomia.SSH2.Crypto.Digest;
using Eunomia.SSH2.Packets;
using Eunomia.SSH2.DH;
using Eunomia.SSH2.Signature;
using Eunomia.SSH2.Log;

namespace Eunomia.SSH2.Transport {
	/// <summary>
	/// Drives SSH key exchange for one connection. Methods marked Synchronized lock the instance.
	/// accessLock guards only lastConnInfo and connectionClosed, so waiting callers never need the
	/// instance lock.
	/// </summary>
	public class KexManager {
		static readonly Logger log=Logger.GetLogger(typeof(KexManager));
		
		KexState kxs;

		int kexCount=0;
		KeyMaterial km = null;
		byte[] sessionId;

		ClientServerHello clientServerHello;

		object accessLock=new object(); /* Synchronize this on "accessLock" instance */
		
		ConnectionInfo lastConnInfo=null;
		bool connectionClosed=false;
		
		/// <summary>
		/// Set when the peer guessed wrong with first_kex_packet_follows. The next KEX packet is
		/// then dropped unread.
		/// </summary>
		bool ignore_next_kex_packet=false;

		TransportManager tm;

		CryptoWishList nextKEXcryptoWishList;
		
		DHGexParameters nextKEXdhgexParameters;

		IServerHostkeyVerifier verifier = null;
		string hostName;
		int port;

		SecureRandom random;

		public KexManager(TransportManager tm, ClientServerHello clientServerHello,
			CryptoWishList initialCryptoWishList, string hostName,
			int port, IServerHostkeyVerifier keyVerifier, SecureRandom random)
		{
			this.tm=tm;

			this.clientServerHello=clientServerHello;
			
			this.nextKEXcryptoWishList=initialCryptoWishList;
			
			// A default DHGexParameters object is used until InitiateKEX supplies another one.
			this.nextKEXdhgexParameters=new DHGexParameters();
			
			this.hostName=hostName;
			this.port=port;
			this.verifier=keyVerifier;
			this.random=random;
		}
		
		/// <summary>
		/// A list of currently supported server host key algorithms,
		/// </summary>
        public static string[] DefaultServerHostkeyAlgorithmList 
		{
			get 
			{
                return new String[] { "ssh-rsa", "ssh-dss" };
			}
		}
		
		/// <summary>
		/// A list of currently supported key exchange methods.
		/// </summary>
        public static string[] DefaultKexAlgorithmList 
		{
			get 
			{
                return new String[]
				    {
                        "diffie-hellman-group-exchange-sha1",
                        "diffie-hellman-group14-sha1",
                        "diffie-hellman-group1-sha1"
				    };
			}
		}

		public byte[] SessionId { get { return sessionId; } }

		public static void CheckServerHostkeyAlgorithmsList(String[] algos) {
			for (int i = 0; i < algos.Length; i++) {
				if ((!"ssh-rsa".Equals(algos[i])) && (!"ssh-dss".Equals(algos[i]))) {
                    throw new ArgumentException("Unknown server host key algorithm '" + algos[i] + "'");
				}
			}		
		}
		
		public static void CheckKexAlgorithmList(String[] algos) {
			for (int i = 0; i < algos.Length; i++) {
                if ((!"diffie-hellman-group-exchange-sha1".Equals(algos[i]))
					&& (!"diffie-hellman-group14-sha1".Equals(algos[i]))
					&& (!"diffie-hellman-group1-sha1".Equals(algos[i])))
				{
                    throw new ArgumentException("Unknown kex algorithm '" + algos[i] + "'");
				}
			}		
		}


		/// <summary>
		/// This method blocks until a new set of negotiated parameters is available.
		/// </summary>
		/// <param name="minKexCount">minimum KEX counter value</param>
		/// <returns></returns>
        public ConnectionInfo GetOrWaitForConnectionInfo(int minKexCount) 
		{
			bool wasInterrupted = false;

			try {
			lock (accessLock) 
			{

				while (true) 
				{
					if ((lastConnInfo != null) && (lastConnInfo.KeyExchangeCounter >= minKexCount)) {
						return lastConnInfo;
					}

					if (connectionClosed) {
						throw new IOException("Key exchange was not finished, connection is closed.");
					}

					try {
						System.Threading.Monitor.Wait(accessLock); 
					}
					catch (System.Threading.ThreadInterruptedException) { 
						wasInterrupted = true; 
					}
				}
			} /* synchronized (accessLock) */
			}
			finally {
				if (wasInterrupted) 
                    System.Threading.Thread.CurrentThread.Interrupt();
			}
		} /* end method*/

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void InitiateKEX(CryptoWishList cryptoWishList, DHGexParameters dhgex) {
			this.nextKEXcryptoWishList=cryptoWishList;
			this.nextKEXdhgexParameters=dhgex;

			// A running exchange keeps its own LocalKEX. Only a later exchange picks up the new
			// settings.
			if (kxs != null)
				return; /* Kex already running. It will use the updated values (for which I am interested). */

			kxs=new KexState();
			kxs.DHGexParameters=nextKEXdhgexParameters;

			PacketKexInit kp=new PacketKexInit(nextKEXcryptoWishList, random);
			kxs.LocalKEX=kp;

			tm.SendKexMessage(kp.Payload);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void HandleMessage(byte[] msg, int msgLength) {

	    	/* Is it a KEX Packet? */

			if (msg == null) {
				lock(accessLock) {
					connectionClosed = true;
					System.Threading.Monitor.PulseAll(accessLock);
				} //end lock
				return;
			}

			// kxs is null only between exchanges, and then only KEXINIT may start a new one.
			if ((kxs == null) && (msg[0] != Constants.SSH_MSG_KEXINIT))
				throw new IOException("Unexpected KEX message (type " + msg[0] + ")");

			if (ignore_next_kex_packet)
			{
				/* OpenSSH is wrong at one point: if they send a SSH_MSG_KEXINIT
				 * packet and the other side already made a step further 
				 * and sent a kexdhinit/kexdhreply packet, they currently 
				 * do NOT set the "first_kex_packet_follows" to zero and ignore 
				 * the next kex packet if it does not match the guess,
				 * but just ignore the first kex packet which comes in...
				 * see packet.c, which was modified
				 * to ignore the next packet in such a situation.
				 * This affects us only if we are in server mode -
				 * i.e., after we sent a SSH_MSG_KEXINIT packet
				 * and the client answers with a wrong guess.
				 */
				ignore_next_kex_packet = false;
				return;
			}

			if (msg[0] == Constants.SSH_MSG_KEXINIT)
			{
				/* We allow to send a new kexinit packet during an active kex - 
				 * this should be OK for SSH-2 based exchange (see draft).
				 * OTOH, only send new kexinit packets ONLY if there is no "open" kex.
				 */

				if ((kxs != null) && (kxs.State != 0)) 
				{
                    throw new IOException("Unexpected SSH_MSG_KEXINIT message during on-going kex exchange!");
				}

				// When the server starts the exchange, the client must answer with its own KEXINIT
				// before negotiating.
				if (kxs == null) 
				{
					kxs = new KexState();
					kxs.DHGexParameters = nextKEXdhgexParameters;

					PacketKexInit kp = new PacketKexInit(nextKEXcryptoWishList, random);
					kxs.LocalKEX = kp;

					tm.SendKexMessage(kp.Payload);
				}

				PacketKexInit kip = new PacketKexInit(msg, 0, msgLength);
				kxs.RemoteKEX = kip;

				// Both KEXINIT payloads must be kept intact, because the exchange hash H is
				// computed over them.
				kxs.NP = MergeKexParameters(kxs.LocalKEX.KexParameters, kxs.RemoteKEX.KexParameters);

                if (!kxs.NP.NegotiateSuccessful)
                    throw new IOException("Cannot negotiate, proposals do not match.");

				if (kxs.RemoteKEX.FirstKexPacketFollows && !kxs.NP.GuessOk)
				{
					/* Guess was wrong, we will be ignoring the next SSH_MSG_KEX* packet */
					ignore_next_kex_packet=true;
				}

				/* Start the KEX algorithm */

				if (kxs.NP.KexAlgo.Equals("diffie-hellman-group-exchange-sha1"))
				{
					// A MinGroupLength of 0 selects the older request, which carries only the
					// preferred group size.
					if (kxs.DHGexParameters.MinGroupLength == 0)
					{
						PacketKexDHGexRequestOld knagr=new PacketKexDHGexRequestOld(kxs.DHGexParameters);
						tm.SendKexMessage(knagr.Payload);
					}
					else
					{
						PacketKexDHGexRequest kgr=new PacketKexDHGexRequest(kxs.DHGexParameters);
						tm.SendKexMessage(kgr.Payload);
					}
					// State 1 means a request has been sent and the reply is awaited. In group
					// exchange, state 2 means the group has been received and the client's public
					// value sent. -1 means the client's keys are active and the peer's NEWKEYS is
					// awaited.
					kxs.State = 1;
					return;
				}

                if (kxs.NP.KexAlgo.Equals("diffie-hellman-group1-sha1") || kxs.NP.KexAlgo.Equals("diffie-hellman-group14-sha1"))
				{
					kxs.DHX = new DHExchange();

                    if (kxs.NP.KexAlgo.Equals("diffie-hellman-group1-sha1"))
						kxs.DHX.Init(1, random);
                    if (kxs.NP.KexAlgo.Equals("diffie-hellman-group14-sha1"))
                        kxs.DHX.Init(14, random);

					PacketKexDHInit kdhi=new PacketKexDHInit(kxs.DHX.E);
					tm.SendKexMessage(kdhi.Payload);
					kxs.State = 1;
					return;
				}
				
				throw new InvalidOperationException("Unkown KEX method!");
			}

	   		if (msg[0] == Constants.SSH_MSG_NEWKEYS)
	   		{
	   			// km is set only in FinishKex, so a NEWKEYS that arrives before our own NEWKEYS is
	   			// rejected.
	   			if (km==null)
	   				throw new IOException("Peer sent SSH_MSG_NEWKEYS, but I have no key material ready!");

	   			IBlockCipher cipher;
	   			MAC mac;

				try 
				{
				    cipher = BlockCipherFactory.CreateCipher(kxs.NP.EncAlgoServerToClient, false, km.EncKeyServerToClient, km.InitialIVServerToClient);
					mac = new MAC(kxs.NP.MacAlgoServerToClient, km.IntegrityKeyServerToClient);
				}
				catch (ArgumentException)
				{
                        throw new IOException("Fatal error during MAC startup!");
				}
				
				// Incoming packets switch to the new keys only on the peer's NEWKEYS. Outgoing
				// packets switched earlier, in FinishKex.
				tm.ChangeReceiveCipher(cipher, mac);

				/* Tell the world about the negotiated methods... */

				ConnectionInfo info = new ConnectionInfo();
				
				// The counter starts at 1 for the first exchange, which lets
				// GetOrWaitForConnectionInfo wait for a specific rekey.
				kexCount++;

				info.KeyExchangeAlgorithm = kxs.NP.KexAlgo;
				info.KeyExchangeCounter = kexCount;
				info.ClientToServerCryptoAlgorithm = kxs.NP.EncAlgoClientToServer;
				info.ServerToClientCryptoAlgorithm = kxs.NP.EncAlgoServerToClient;
				info.ClientToServerMACAlgorithm = kxs.NP.MacAlgoClientTOServer;
				info.ServerToClientMACAlgorithm = kxs.NP.MacAlgoServerToClient;
				info.ServerHostkeyAlgorithm = kxs.NP.ServerHostkeyAlgo;
				info.ServerHostkey = kxs.Hostkey;

				lock (accessLock)
				{
					lastConnInfo = info;
					System.Threading.Monitor.PulseAll(accessLock);
				}

				// Clearing kxs allows a later KEXINIT to start a new exchange.
				kxs = null;

				return;
		   	}
		   			   		
			if ((kxs == null) || (kxs.State == 0))
			   	throw new IOException("Unexpected Kex submessage!");
			   
			/* Now, we are in the middle of the KEX. */
			   
			if (kxs.NP.KexAlgo.Equals("diffie-hellman-group-exchange-sha1"))
			{
				if (kxs.State == 1)
				{
					PacketKexDHGexGroup dhgg=new PacketKexDHGexGroup(msg, 0, msgLength);
					kxs.DHGX=new DHGroupExchange(dhgg.P, dhgg.G);
					kxs.DHGX.Init(random);

					PacketKexDHGexInit kgi=new PacketKexDHGexInit(kxs.DHGX.E);
					tm.SendKexMessage(kgi.Payload);

					kxs.State = 2;
					return;
				}

				if (kxs.State == 2)
				{
					PacketKexDHGexReply kgr=new PacketKexDHGexReply(msg, 0, msgLength);
					kxs.Hostkey=kgr.Hostkey;

					// With no verifier, any host key is accepted; the signature check below still
					// runs.
					if (verifier!=null)
					{
						bool verificationOK=false;

						try 
						{
							verificationOK=verifier.VerifyServerHostkey(hostName, port, kxs.NP.ServerHostkeyAlgo, kxs.Hostkey);
						}
						catch (Exception e) 
						{
							// The verifier's exception is wrapped so callers see a single
							// IOException type for failed exchanges.
							throw new IOException("The server hostkey was not accepted by the verifier callback.  " + e.Message);
						}

						if (verificationOK==false)
							throw new IOException("The server hostkey was not accepted by the verifier callback");
					}

					kxs.DHGX.F=kgr.F;

					try
					{
						kxs.H = kxs.DHGX.CalculateH(clientServerHello.GetClientString(), clientServerHello.GetServerString(), kxs.LocalKEX.Payload, kxs.RemoteKEX.Payload, kgr.Hostkey, kxs.DHGexParameters);
					}
					catch (ArgumentException e) 
					{
					    throw new IOException("KEX error.  " + e.Message);
					}

					// The signature is checked against H, so a host key that passes the verifier
					// must also prove that it signed this exchange.
					bool sigOK=VerifySignature(kgr.Signature, kxs.Hostkey);

					if (sigOK==false)
						throw new IOException("Hostkey signature sent by remote is wrong!");

					kxs.K = kxs.DHGX.K;

					FinishKex();

					// FinishKex has already sent NEWKEYS. -1 makes any further KEX submessage fall
					// to the exception below.
					kxs.State = -1;
					return;
				}
				
				throw new InvalidOperationException("Illegal State in KEX Exchange!");
			}

		    if (kxs.NP.KexAlgo.Equals("diffie-hellman-group1-sha1") || kxs.NP.KexAlgo.Equals("diffie-hellman-group14-sha1"))
			{
				if (kxs.State == 1)
				{
					PacketKexDHReply kr=new PacketKexDHReply(msg, 0, msgLength);
					kxs.Hostkey = kr.Hostkey;

					if (verifier!=null)
					{
						bool verificationOK=false;

						try 
						{
							verificationOK = verifier.VerifyServerHostkey(hostName, port, kxs.NP.ServerHostkeyAlgo, kxs.Hostkey);
						}
						catch (Exception e) 
						{
							throw new IOException("The server hostkey was not accepted by the verifier callback.  " + e.Message);
						}

						if (verificationOK==false)
							throw new IOException("The server hostkey was not accepted by the verifier callback");
					}

					kxs.DHX.F=kr.F;

					try
					{
						kxs.H = kxs.DHX.CalculateH(clientServerHello.GetClientString(), clientServerHello.GetServerString(), kxs.LocalKEX.Payload, kxs.RemoteKEX.Payload, kr.Hostkey);
					}
					catch (ArgumentException e) 
					{
					    throw new IOException("KEX error.  " + e.Message);
					}

					bool sigOK=VerifySignature(kr.Signature, kxs.Hostkey);

					if (sigOK == false)
						throw new IOException("Hostkey signature sent by remote is wrong!");

					kxs.K = kxs.DHX.K;

					FinishKex();

					kxs.State = -1;
					return;
				}
			}			   	
			   
			throw new InvalidOperationException("Unkown KEX method! ("+kxs.NP.KexAlgo+")");
		}

		/// <summary>
		/// Returns the first match.
		/// </summary>
		/// <param name="client">Clients proposals</param>
		/// <param name="server">Servers proposals</param>
		/// <returns>First algo of client that is also one of the server's proposals.</returns>
        private static string GetFirstMatch(string[] client, string[] server) {

			if ((client == null) || (server == null))
                throw new ArgumentException("GetFirstMatch at least one string array is null.");

			/* If the client offered an empty list, then return "null",
			 * even if the server sent an empty list.
			 */

			if (client.Length == 0)
				return null;

			for (int i = 0; i < client.Length; i++)
			{
				for (int j = 0; j < server.Length; j++)
				{
					if (client[i].Equals(server[j]))
						return client[i];
				}
			}

			/* No match => negotiation failed */
			throw new NegotiateException();
		}

		/// <summary>
		/// The first algorithm on the client list had also to be the first match
		/// on the servers list. If that is true, then the guess was correct.
		/// This is obviously only an issue for the case where a server sends a
		/// KexInitPacket with guessOK set. In this case it decides where to start.
		/// If the match was not the first on the client list then the 
		/// optimistic kex guess was wrong and the client must ignore the next kex packet.
		/// </summary>
		/// <param name="a">kex parameters for side a</param>
		/// <param name="b">kex parameters for side b</param>
		/// <returns></returns>
        private static bool CompareFirstOfNameList(string[] a, string[] b) 
		{
			if ((a == null) || (b == null))
				throw new ArgumentException("CompareFirstOfNameList at least one string array is null.");

			if ((a.Length == 0) && (b.Length == 0))
				return true;

			if ((a.Length == 0) || (b.Length == 0))
				return false;

			return a[0].Equals(b[0]);
		}

		/// <summary>
		/// A guess depends only on the KEX and host key algorithm lists.
		/// </summary>
		private static bool IsGuessOK(KexParameters cpar, KexParameters spar)
		{
			if (CompareFirstOfNameList(cpar.KexAlgorithms, spar.KexAlgorithms) == false)
				return false;

			if (CompareFirstOfNameList(cpar.ServerHostkeyAlgorithms, spar.ServerHostkeyAlgorithms) == false)
				return false;

			return true;
		}

		/// <summary>
		/// Decides on the key exchange method, encrytion to be used and so on.
		/// </summary>
		/// <param name="client"></param>
		/// <param name="server"></param>
		/// <returns>The negotiated methods.</returns>
        private static NegotiatedParameters MergeKexParameters(KexParameters client, KexParameters server) {
			NegotiatedParameters np = new NegotiatedParameters();

			try 
			{
				np.KexAlgo = GetFirstMatch(client.KexAlgorithms, server.KexAlgorithms);
				log.Log(20, "kex_algo=" + np.KexAlgo);

				np.ServerHostkeyAlgo = GetFirstMatch(client.ServerHostkeyAlgorithms, server.ServerHostkeyAlgorithms);
				log.Log(20, "server_host_key_algo=" + np.ServerHostkeyAlgo);

				np.EncAlgoClientToServer = GetFirstMatch(client.EncryptionAlgorithmsClientToServer, server.EncryptionAlgorithmsClientToServer);
				np.EncAlgoServerToClient = GetFirstMatch(client.EncryptionAlgorithmsServerToClient, server.EncryptionAlgorithmsServerToClient);
				log.Log(20, "enc_algo_client_to_server=" + np.EncAlgoClientToServer);
				log.Log(20, "enc_algo_server_to_client=" + np.EncAlgoServerToClient);

				np.MacAlgoClientTOServer = GetFirstMatch(client.MacAlgorithmsClientToServer, server.MacAlgorithmsClientToServer);
				np.MacAlgoServerToClient = GetFirstMatch(client.MacAlgorithmsServerToClient, server.MacAlgorithmsServerToClient);
				log.Log(20, "mac_algo_client_to_server=" + np.MacAlgoClientTOServer);
				log.Log(20, "mac_algo_server_to_client=" + np.MacAlgoServerToClient);

				np.CompAlgoClientToServer = GetFirstMatch(client.CompressionAlgorithmsClientToServer, server.CompressionAlgorithmsClientToServer);
				np.CompAlgoServerToClient = GetFirstMatch(client.CompressionAlgorithmsServerToClient, server.CompressionAlgorithmsServerToClient);
				log.Log(20, "comp_algo_client_to_server=" + np.CompAlgoClientToServer);
				log.Log(20, "comp_algo_server_to_client=" + np.CompAlgoServerToClient);
			}
			catch (NegotiateException)
			{
				np.NegotiateSuccessful=false;
				return np;
			}
			
			/* Not so "exciting" part */

			try
			{
				np.LangClientToServer = GetFirstMatch(client.LanguagesClientToServer, server.LanguagesClientToServer);
			}
			catch (NegotiateException) 
			{
				np.LangClientToServer=null;
			}

			try
			{
				np.LangServerToClient = GetFirstMatch(client.LanguagesServerToClient, server.LanguagesServerToClient);
			}
			catch (NegotiateException)
			{
				np.LangServerToClient=null;
			}

			if (IsGuessOK(client, server))
			{
				np.GuessOk = true;
			}

			np.NegotiateSuccessful = true;

			return np;
		}

		/// <summary>
		/// Derives the keys and IVs for both directions from H, K and the session id. The lengths
		/// come from the negotiated cipher and MAC. Returns false if an algorithm is rejected.
		/// </summary>
		private bool EstablishKeyMaterial()
		{
			try 
			{       
				int mac_cs_key_len=MAC.GetKeyLen(kxs.NP.MacAlgoClientTOServer);
			   	int enc_cs_key_len=BlockCipherFactory.GetKeySize(kxs.NP.EncAlgoClientToServer);
			   	int enc_cs_block_len=BlockCipherFactory.GetBlockSize(kxs.NP.EncAlgoClientToServer);
			   	
			   	int mac_sc_key_len=MAC.GetKeyLen(kxs.NP.MacAlgoServerToClient);
				int enc_sc_key_len=BlockCipherFactory.GetKeySize(kxs.NP.EncAlgoServerToClient);
			    int enc_sc_block_len=BlockCipherFactory.GetBlockSize(kxs.NP.EncAlgoServerToClient);

				km=KeyMaterial.Create("SHA1", kxs.H, kxs.K, sessionId, enc_cs_key_len, enc_cs_block_len, mac_cs_key_len, enc_sc_key_len, enc_sc_block_len, mac_sc_key_len);
			}
			catch(ArgumentException)
			{
				return false;
			}	
			
			return true;
		}

		private void FinishKex()
		{
			// The H of the first exchange becomes the session id and is kept through every later
			// rekey.
			if(sessionId==null)
				sessionId=kxs.H;

			// If this fails, km stays null or keeps the old keys; the result is not checked.
			EstablishKeyMaterial();

			PacketNewKeys ccpnk=new PacketNewKeys();
			// NEWKEYS must go out under the old keys before the send cipher changes.
			tm.SendKexMessage(ccpnk.Payload);

			IBlockCipher cipher;
			MAC mac;

	    	try 
	    	{
				cipher = BlockCipherFactory.CreateCipher(kxs.NP.EncAlgoClientToServer, true, km.EncKeyClientToServer, km.InitialIVClientToServer);
				mac = new MAC(kxs.NP.MacAlgoClientTOServer, km.IntegrityKeyClientToServer);
			}
			catch (ArgumentException) 
			{
				throw new IOException("Fatal error during MAC startup!");
			}

			tm.ChangeSendCipher(cipher, mac);

			// Raises KexFinished once the send side runs on the new keys.
			tm.KexFinished();
		}

		/// <summary>
		/// Verify the host key signature of the exchange hash.
		/// </summary>
		private bool VerifySignature(byte[] sig, byte[] hostkey) 
		{
            if (kxs.NP.ServerHostkeyAlgo.Equals("ssh-rsa"))
			{
		    	RSASignature rs=RSASHA1Verify.DecodeSSHRSASignature(sig);
		    	RSAPublicKey rpk=RSASHA1Verify.DecodeSSHRSAPublicKey(hostkey);

				log.Log(50, "Verifying ssh-rsa signature");

				return RSASHA1Verify.VerifySignature(kxs.H, rs, rpk);		    		
			}

			if (kxs.NP.ServerHostkeyAlgo.Equals("ssh-dss"))
			{
		        DSASignature ds=DSASHA1Verify.DecodeSSHDSASignature(sig);
				DSAPublicKey dpk=DSASHA1Verify.DecodeSSHDSAPublicKey(hostkey);

				log.Log(50, "Verifying ssh-dss signature");

				return DSASHA1Verify.VerifySignature(kxs.H, ds, dpk);		    		
			}
			
		    throw new IOException("Unknown server host key algorithm '" + kxs.NP.ServerHostkeyAlgo + "'");
		}
	}
}
