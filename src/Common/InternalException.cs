using System;

namespace Hi.Common;

/// <summary>
/// A state the code should never reach, such as an enum value without a branch.
/// </summary>
public class InternalException : Exception
{
	public InternalException(string message = "Internal error.") : base(message) { }
}
