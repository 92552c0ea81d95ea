/*
 * Checks the clamping rules of the held-resource types: Add stores up to the limit and returns the
 * part that did not fit, a limit below the held value is refused, and a negative Set stores zero.
 */
using Jalsato.Service.Susanoo.UserData;
using Xunit;

namespace Susanoo.Tests
{
    // The held resources the home screen shows are clamped to the storage limit.
    public class ResourceTests
    {
        [Fact]
        public void AddStoresUpToTheLimitAndReturnsTheOverflow()
        {
            var materia = new Materia();
            materia.SetLimit(100);
            materia.Set(80);
            // 80 held plus 30 added is 110; the limit of 100 keeps 100, and Add returns the 10
            // that did not fit.
            Assert.Equal(10, materia.Add(30));
            Assert.Equal(100, materia.Value);
            Assert.True(materia.IsFull);
        }

        [Fact]
        public void LimitBelowTheHeldValueIsRefused()
        {
            var orb = new Orb();
            orb.Set(50);
            Assert.Throws<System.ArgumentException>(() => orb.SetLimit(40));
        }

        [Fact]
        public void NegativeValueClampsToZero()
        {
            var crystal = new Crystal();
            crystal.Set(20);
            Assert.Equal(0, crystal.Set(-5));
            Assert.Equal(0, crystal.Value);
        }
    }
}
