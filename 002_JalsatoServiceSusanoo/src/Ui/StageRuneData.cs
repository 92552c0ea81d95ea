/*
 * Pairs a rune with its prize id and an obtained flag, and only the flag changes after
 * construction.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class StageRuneData
    {
        private RuneData _runeData;
        private uint _masterTreasurePrizeId;
        private bool _isObtained;

        public StageRuneData(RuneData runeData, uint masterTreasurePrizeId, bool isObtained)
        {
            _runeData = runeData;
            _masterTreasurePrizeId = masterTreasurePrizeId;
            _isObtained = isObtained;
        }

        public RuneData RuneData {
            get { return _runeData; }
        }

        public uint MasterTreasurePrizeId {
            get { return _masterTreasurePrizeId; }
        }

        public bool IsObtained {
            get { return _isObtained; }
        }

        /// <summary>
        /// Replaces only the flag; the rune and prize id stay as constructed, so the same entry
        /// object can be updated in place.
        /// </summary>
        public void SetIsObtained(bool value) {
            _isObtained = value;
        }
    }
}
