using System.Collections.Generic;

namespace 线路绘图工具
{
    /// <summary>
    /// A device that makes its own balises.
    /// </summary>
    public interface IBaliseCreator
    {
        void CreateBalise();
        List<Balise> Balises { get; }
    }
}
