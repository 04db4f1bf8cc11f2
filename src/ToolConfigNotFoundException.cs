/*
 * Exception that carries the numeric id of a tool configuration that could not be found.
 */
using System;

namespace Hi.Numerical;
public class ToolConfigNotFoundException : Exception
{
    public int ConfigId { get; set; }
    
    public ToolConfigNotFoundException(int configId, string msg) : base(msg)
    {
        ConfigId = configId;
    }
}
