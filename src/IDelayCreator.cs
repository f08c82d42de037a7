using System.Collections.Generic;

namespace 线路绘图工具
{
    /// <summary>
    /// An element that links to other elements once the whole layout has been read.
    /// </summary>
    public interface IDelayCreator
    {
        void LoadDevice(List<GraphicElement> elements);
    }
}
