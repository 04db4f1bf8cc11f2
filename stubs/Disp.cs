// Stand-in for the renderer (Hi.Disp). It draws nothing: it keeps the current translation and
// records each caption with the position where it would be drawn, so a caller can read it back.
using System.Collections.Generic;
using Hi.Geom;

namespace Hi.Disp;

/// <summary>
/// Drawing context: the model matrix stack and what was drawn.
/// </summary>
public class Bind
{
	public ModelMatStack ModelMatStack { get; } = new();
	public List<(string Caption, vec3d_t Position)> Drawn { get; } = new();
}

/// <summary>
/// Translation-only model matrix stack.
/// </summary>
public class ModelMatStack
{
	readonly Stack<vec3d_t> saved = new();
	public vec3d_t Current { get; private set; } = vec3d_t.Zero;

	public void Push() => saved.Push(Current);
	public void Pop() => Current = saved.Pop();

	/// <summary>
	/// Moves the current frame; null moves nothing.
	/// </summary>
	public void Trans(vec3d_t? t) => Current += t ?? vec3d_t.Zero;
}

public static class Flag
{
	public static class CoordinateDrawing
	{
		/// <summary>
		/// Records the caption at the current position.
		/// </summary>
		public static void Display(Bind bind, string caption) => bind.Drawn.Add((caption, bind.ModelMatStack.Current));
	}
}
