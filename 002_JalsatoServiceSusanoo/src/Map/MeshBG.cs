/*
 * Picks a background animation name and registers its arc, texture and mesh sources under the key
 * "bg", then plays the sequence once loading finishes.
 */
using UnityEngine;
using System.Collections.Generic;

using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
    public class MeshBG : LwfAnimatingMesh
    {
        private const string DEFAULT_BG_NAME = "bg_hometown";

        public MeshBG()
        {
        }

        public void Init(uint worldFieldId)
        {
            string bgName = DEFAULT_BG_NAME;

            // World field 0, or a field whose name lookup is empty, keeps the default background.
            if (worldFieldId != 0)
            {
                if (MasterWorldField.GetLwfNameById(worldFieldId) != string.Empty)
                {
                    bgName = MasterWorldField.GetLwfNameById(worldFieldId);
                }
            }

            // A battle scene during a busy tutorial overrides any field choice.
            if (TutorialEngine.Instance.IsBusy && AnimalMain.Instance.UserData.Tutorial.IsSceneBattle)
            {
                bgName = "bg_darkLord_1";
            }

            // meshSourcesPathTable must hold an entry for bgName with "arc", "texture" and "mesh"
            // keys; Init reads all three.
            string mesh_source = MapEngine.meshSourcesPathTable[bgName]["arc"].ToString();
            string mesh_tex_source = MapEngine.meshSourcesPathTable[bgName]["texture"].ToString();
            string mesh_data_source = MapEngine.meshSourcesPathTable[bgName]["mesh"].ToString();

            this.meshSources = new Dictionary<string, List<LwfMesh.MeshSource>>()
            {
                { "bg",
                    new List<LwfMesh.MeshSource>() {
                        new LwfMesh.MeshSource(
                            mesh_source,
                            mesh_tex_source,
                            mesh_data_source
                        )
                    }
                }
            };
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            PlaySequence();
        }
    }
}
