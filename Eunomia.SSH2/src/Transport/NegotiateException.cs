using System;

namespace Eunomia.SSH2.Transport {
/// <summary>
/// Thrown when two name lists have no algorithm in common.
/// </summary>
public class NegotiateException : Exception {
}
}
