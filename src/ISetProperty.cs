using System.Collections.Generic;

namespace 线路绘图工具
{
    /// <summary>
    /// An object whose listed properties the property panel shows and edits.
    /// </summary>
    public interface ISetProperty
    {
        List<string> PropertyNames { get; }
    }
}
