/*
 * Describes an axis-aligned rectangle by its minimum and maximum X and Y and tests points against
 * it.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class SizeData
    {
        private float _minX;
        private float _minY;
        private float _maxX;
        private float _maxY;

        /// <summary>
        /// The parameters are ordered minX, maxX, minY, maxY, unlike the getters below.
        /// </summary>
        public SizeData(float minX, float maxX, float minY, float maxY)
        {
            _minX = minX;
            _maxX = maxX;
            _minY = minY;
            _maxY = maxY;
        }

        public float getMinX() { return _minX; }
        public float getMinY() { return _minY; }
        public float getMaxX() { return _maxX; }
        public float getMaxY() { return _maxY; }

        /// <summary>
        /// Bounds are inclusive: with X from 0 to 10, x = 10 is contained and x = 10.1 is out.
        /// isOut is the exact opposite, except that for a NaN coordinate both can return false.
        /// </summary>
        public bool isContain(float posX, float posY) {
            return ((_minX <= posX && posX <= _maxX) &&
                    (_minY <= posY && posY <= _maxY));
        }

        public bool isOut(float posX, float posY) {
            return ((_minX > posX || posX > _maxX) ||
                    (_minY > posY || posY > _maxY));
        }
    }
}
