namespace Hi.Common;

/// <summary>
/// Two consecutive items: the previous and the current one.
/// </summary>
public class SeqPair<T>
{
	public T pre;
	public T cur;

	public SeqPair(T pre, T cur)
	{
		this.pre = pre;
		this.cur = cur;
	}
}
