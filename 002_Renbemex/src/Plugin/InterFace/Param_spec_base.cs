namespace Renbemex.Plugin.InterFace
{
    /// <summary>
    /// Param_spec 参数 基类
    /// </summary>
    public abstract class Param_spec_base
    {
    }
}
