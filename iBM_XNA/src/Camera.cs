/*
 * Holds view and projection matrices for rendering. Each setter replaces one matrix. The combined
 * view-projection matrix changes only when UpdatePerspectiveProjectionMatrix runs, so that call
 * must follow any setter. A static field records the camera that SetCurrent marked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
/**
 Standard Camera+Projection setup shared accross platform
 **/
namespace iBM_XNA {
	public class Camera	{
		public Matrix _viewMatrix;
		public Matrix _projectionMatrix;
		public Matrix _viewProjectionMatrix;
		public static Camera _currentCamera;

		public void SetOrthoMatrix(float l, float r, float bottom, float top, float n, float f) {
			_projectionMatrix = Matrix.CreateOrthographicOffCenter(l,r,bottom,top,n,f);
		}
		public void SetProjectionMatrix(ref Matrix proj) {
			_projectionMatrix = proj;
		}
		public void SetViewMatrix(ref Matrix view) {
			_viewMatrix = view;
		}
		public void UpdatePerspectiveProjectionMatrix() {
			// With XNA's row-vector convention this applies the view before the projection.
			_viewProjectionMatrix = _viewMatrix * _projectionMatrix;
		}
		void SetCurrent() {
			_currentCamera = this;
		}
		static Camera GetCurrent() {
			return _currentCamera;
		}
	}
}
