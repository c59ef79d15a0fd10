using System;

namespace Eunomia.SSH2 {
/// <summary>
/// The group sizes in bits that a diffie-hellman-group-exchange-sha1 request asks for. A
/// MinGroupLength of 0 selects the older request, which carries only PrefGroupLength.
/// </summary>
public class DHGexParameters {
	public int MinGroupLength=1024;
	public int PrefGroupLength=2048;
	public int MaxGroupLength=8192;
}
}
