/*
 * Carries the data for the map screen: the list of maps, a map number, the materia needed for PvP
 * and whether the player has enough.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class ShowMapData
    {
        private ListEx<MapData> _mapDataArr;
        private int _mapNum;
        private int _requiredMateriaForPvP;
        private bool _hasEnoughMateria;

        public ShowMapData(ListEx<MapData> mapDataArr, int mapNum, int requiredMateriaForPvP, bool hasEnoughMateria)
        {
            _mapDataArr = mapDataArr;
            _mapNum = mapNum;
            _requiredMateriaForPvP = requiredMateriaForPvP;
            // The enough-materia flag is taken as given and never compared with the required
            // amount here, so the caller must keep the two consistent.
            _hasEnoughMateria = hasEnoughMateria;
        }

        public ListEx<MapData> MapDataArr {
            get { return _mapDataArr; }
        }

        public int MapNum {
            get { return _mapNum; }
        }

        public int RequiredMateriaForPvP {
            get { return _requiredMateriaForPvP; }
        }

        public bool HasEnoughMateria
        {
            get { return _hasEnoughMateria; }
        }

    }
}
