/*
 * Stores the single algorithm picked for each KEXINIT list and direction, plus two flags that this
 * class only holds.
 */
using System;

namespace Eunomia.SSH2.Transport {
/// <summary>
/// The algorithms that both KEXINIT messages agree on.
/// </summary>
public class NegotiatedParameters {
	public bool GuessOk;
	public bool NegotiateSuccessful;
	public string KexAlgo;
	public string ServerHostkeyAlgo;
	public string EncAlgoClientToServer;
	public string EncAlgoServerToClient;
	public string MacAlgoClientTOServer;
	public string MacAlgoServerToClient;
	public string CompAlgoClientToServer;
	public string CompAlgoServerToClient;
	public string LangClientToServer;
	public string LangServerToClient;
}
}
