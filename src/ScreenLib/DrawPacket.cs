/*
 * Bundles an effect, world, view and projection matrices, and a vertex and index buffer into one
 * object; the constructor only stores them, and nothing here reads them back.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace ScreenLib
{
	public class DrawPacket
	{
		private Effect effect;
		private Matrix world;
		private Matrix view;
		private Matrix projection;

		private Microsoft.DirectX.Direct3D.VertexBuffer vb;
		private Microsoft.DirectX.Direct3D.IndexBuffer ib;
		public DrawPacket(Effect _effect, Matrix _world, Matrix _view, Matrix _projection, VertexBuffer _vb, IndexBuffer _ib)
		{
			this.effect = _effect;
			this.world = _world;
			this.view = _view;
			this.projection = _projection;
			this.vb = _vb;
			this.ib = _ib;
		}
	}
}
