namespace Hi.Numerical.NcArgs;

/// <summary>
/// Marks a Heidenhain argument that stays in effect over later blocks.
/// </summary>
public interface IHeidenhainBlockCacheArg
{
}
