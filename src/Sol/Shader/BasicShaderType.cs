/*
 * Three shader effect kinds, numbered from zero in declaration order.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Sol.Shader
{
	public enum BasicShaderType
	{
		Invert = 0,
		Desaturate,
		InkFade,
	}
}
