/*
 * Holds one tutorial arrow's target view, clip path, offset and scale.
 */
namespace Jalsato.Service.Susanoo.Tutorial
{
	public class Arrow
	{
		public string viewName;
		public string movieClipPath;
		public float offsetX = 0;
		public float offsetY = 0;
		public float scaleX = 1;
		public float scaleY = 1;
	}
}
