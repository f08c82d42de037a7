namespace 线路绘图工具
{
    /// <summary>
    /// A device whose full name is its station's name followed by its own.
    /// </summary>
    public interface IPreName
    {
        string PreName { get; set; }
        string FullName { get; }
    }
}
