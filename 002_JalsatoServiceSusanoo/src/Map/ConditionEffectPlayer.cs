/*
 * Shows the status-condition effects of one field object, such as attack up, defense up or down,
 * slow, freeze, stan and a mark, plus one-shot heal, hit and skill effects. Most condition Play
 * methods go through CreateConditionEffect. With already true it plays only the first prefab once;
 * otherwise it plays the whole prefab list in LastOneLoop mode, and only that looping effect is
 * kept in the field that the matching Stop method destroys. Effects are scaled by scaleRatio,
 * which SetEffectScale reads from MapEngine's effect scale table. PlayHpDrain spawns energy
 * objects at positions supplied by SusanooPlugin, and a private callback spawns hit effects under
 * a separate parent. Destory destroys the drain energies, runs the Stop methods, and then lets the
 * base destroy every registered ornament.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Map
{
    public class ConditionEffectPlayer : OrnamentPlayer
    {
        /// <summary>
        /// Holds 0 until SetEffectScale runs, and every Scaling call below uses it, so
        /// SetEffectScale should be called before any scaled effect plays.
        /// </summary>
        private float scaleRatio;
        private MeshEffect powerUpEffect = null;
        private MeshEffect defenseUpEffect = null;
        private MeshEffect defenseDownEffect = null;
        private MeshEffect moveSlowEffect = null;
        private MeshEffect frozenEffect = null;
        private MeshEffect stanEffect = null;
        private MeshEffect ryzacMarkEffect = null;
        /// <summary>
        /// Drain energies are kept here rather than in createOrnaments, which is why Destory
        /// destroys them separately.
        /// </summary>
        private List<MeshHpDrainEnergy> hpDrainEnergys = null;
        /// <summary>
        /// The parent for hit effects from the drain callback. PlayHpDrain sets it even when it
        /// creates no energies.
        /// </summary>
        private GameObject hitParent = null;
        
        public ConditionEffectPlayer(GameObject parent, string fieldObjectName, float parentSize) : base(parent, fieldObjectName, parentSize)
        {
        }
        
        /// <summary>
        /// If the table entry for fieldObjectName is null, the ratio falls back to the "condition"
        /// value of the "other" entry; otherwise the object's own "condition" value is cast to
        /// float.
        /// </summary>
        public void SetEffectScale(string fieldObjectName){
            if (MapEngine.effectScaleRatioTable[fieldObjectName] == null){
                scaleRatio = (float)MapEngine.effectScaleRatioTable["other"]["condition"];
            } else {
                scaleRatio = (float)MapEngine.effectScaleRatioTable[fieldObjectName]["condition"];
            }
        }
        
        /// <summary>
        /// The drain energies go first because the base list does not hold them. The Stop calls run
        /// while the effect fields are still set, so StopFreeze also plays its sound when a freeze
        /// effect was stored. base.Destory then destroys every registered ornament and sets the
        /// list and parent to null.
        /// </summary>
        public override void Destory()
        {
            if (hpDrainEnergys != null)
            {
                foreach (MeshHpDrainEnergy hpDrainEnergy in hpDrainEnergys)
                {
                    FieldObject.GameObjectDestroy(hpDrainEnergy);
                }
            }
            StopPowerUp();
            StopPowerDown();
            StopDefenseUp();
            StopDefenseDown();
            StopFreeze();
            StopMoveSlow();
            StopRyzacMark();
            StopStan();
            base.Destory();
            powerUpEffect = null;
            defenseDownEffect = null;
            defenseUpEffect = null;
            frozenEffect = null;
            moveSlowEffect = null;
            ryzacMarkEffect = null;
            stanEffect = null;
            hitParent = null;
        }
        
        //攻撃力アップ
        public void PlayPowerUp(bool already)
        {
            string[] prefabNames = new string[]
            {
                "EF_state_atkUp_start",
                "EF_state_atkUp_loop"
            };
            
            // With already true the returned effect is discarded, so StopPowerUp cannot reach it;
            // only Destory, through createOrnaments, removes it from here. Every condition method
            // below uses the same split.
            if (already)
            {
                CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_POWER_UP", already, 1);
            }
            else
            {
                powerUpEffect = CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_POWER_UP", already, 1);
            }
        }
        
        /// <summary>
        /// Acts only on the looping effect stored when PlayPowerUp ran with already false.
        /// </summary>
        public void StopPowerUp()
        {
            if (powerUpEffect != null)
            {
                powerUpEffect.Destroy();
            }
        }
        
        //攻撃力ダウン
        public void PlayPowerDown(bool already)
        {
        }
        
        public void StopPowerDown()
        {
        }
        
        //防御力アップ
        public void PlayDefenseUp(bool already)
        {
            string[] prefabNames = new string[]
            {
                "EF_state_defUp_start",
                "EF_state_defUp_loop"
            };
            
            if (already)
            {
                CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_DEFENSE_UP", already, 1);
            }
            else
            {
                defenseUpEffect = CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_DEFENSE_UP", already, 1);
            }
        }
        
        public void StopDefenseUp()
        {
            if (defenseUpEffect != null)
            {
                defenseUpEffect.Destroy();
            }
        }
        
        //防御力ダウン
        public void PlayDefenseDown(bool already)
        {
            string[] prefabNames = new string[]
            {
                "EF_state_defDown_start",
                "EF_state_defDown_loop"
            };
            
            if (already)
            {
                CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_DEFENSE_DOWN", already, 1);
            }
            else
            {
                defenseDownEffect = CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_DEFENSE_DOWN", already, 1);
            }
        }
        
        public void StopDefenseDown()
        {
            if (defenseDownEffect != null)
            {
                defenseDownEffect.Destroy();
            }
        }
        
        /// <summary>
        /// A one-shot end effect, scaled like the condition effects and registered for Destory, but
        /// not stored in any field.
        /// </summary>
        public void PlayFinishDefenseDown()
        {
            string prefabName = "EF_state_defDown_end";
            var playingEffect = Factory<MeshEffect>.Create("EF_FINISH_DEFENSE_DOWN", parent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false, true);
            playingEffect.Scaling(scaleRatio);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }
        
        //移動速度ダウン
        public void PlayMoveSlow(bool already)
        {
            string[] prefabNames = new string[]
            {
                "EF_state_spdDown_start",
                "EF_state_spdDown_loop"
            };
            
            if (already)
            {
                CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_MOVE_SLOW", already, 1);
            }
            else
            {
                moveSlowEffect = CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_MOVE_SLOW", already, 1);
            }
            
        }
        
        public void StopMoveSlow()
        {
            if (moveSlowEffect != null)
            {
                moveSlowEffect.Destroy();
            }
        }
        
        //石化
        public void PlayFreeze(bool already)
        {
            string[] prefabNames = new string[]
            {
                "EF_state_freeze_start",
                "EF_state_freeze_loop"
            };
            
            // Only freeze passes end offsets, one entry for each of its two prefabs. They reach
            // Init only in the looping branch; the already branch uses the single endOffset of 1.
            int[] endOffsets = new int[]
            {
                5,
                10
            };

            
            if (already)
            {
                CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_FROZEN", already, 1, endOffsets);
            }
            else
            {
                frozenEffect = CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_FROZEN", already, 1, endOffsets);
            }
            
            // The sound plays in both branches, so a freeze shown as already active also makes a
            // sound.
            SoundUtil.PlaySkillSE2(602000u);
        }
        
        public void StopFreeze()
        {
            if (frozenEffect != null)
            {
                frozenEffect.Destroy();
                // This second sound plays only when a stored freeze effect is destroyed, including
                // during Destory.
                SoundUtil.PlaySkillSE3(602000u);
            }
        }
        
        public void PlayFinishFreeze()
        {
            string prefabName = "EF_state_freeze_end";
            var playingEffect = Factory<MeshEffect>.Create("EF_FINISH_FROZEN", parent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false, true);
            playingEffect.Scaling(scaleRatio);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }
        
        //スタン
        public void PlayStan(bool already)
        {
            string[] prefabNames = new string[]
            {
                "EF_state_faint_start",
                "EF_state_faint_loop"
            };
            
            if (already)
            {
                CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_STAN", already, 1);
            }
            else
            {
                stanEffect = CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_STAN", already, 1);
            }
        }
        
        public void StopStan()
        {
            if (stanEffect != null)
            {
                stanEffect.Destroy();
            }
        }
        
        /// <summary>
        /// Uses the same prefabs as PlayDefenseDown but its own factory name and field, and plays a
        /// sound after the effect in both branches.
        /// </summary>
        public void PlayRyzacMark(bool already)
        {
            string[] prefabNames = new string[]
            {
                "EF_state_defDown_start",
                "EF_state_defDown_loop"
            };
            
            if (already)
            {
                CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_RYZAC_MARK", already, 1);
            }
            else
            {
                ryzacMarkEffect = CreateConditionEffect(prefabNames[0], ref prefabNames, "EF_RYZAC_MARK", already, 1);
            }
            
            SoundUtil.PlaySkillSE2(660000u);            
        }
        
        public void StopRyzacMark()
        {
            if (ryzacMarkEffect != null)
            {
                ryzacMarkEffect.Destroy();
            }
        }
        
        public void PlayFinishRyzacMark()
        {
            string prefabName = "EF_state_defDown_end";
            var playingEffect = Factory<MeshEffect>.Create("EF_FINISH_RYZAC_MARK", parent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false, true);
            playingEffect.Scaling(scaleRatio);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }
        
        /// <summary>
        /// The heal and skill-hit effects are not passed through Scaling, unlike the condition
        /// effects. Each plays once and is only registered in createOrnaments.
        /// </summary>
        public void PlayHealBig()
        {
            string prefabName = "EF_luko_skillA_heal";
            var playingEffect = Factory<MeshEffect>.Create("EF_BIG_HEAL", parent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false, true);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }
        
        public void PlayHealSmall()
        {
            string prefabName = "EF_ryzac_skillP_hit";
            var playingEffect = Factory<MeshEffect>.Create("EF_SMALL_HEAL", parent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false, true);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }
        
        public void PlayKyzerActiveSkillHit()
        {
            string prefabName = "EF_cross_hit";
            var playingEffect = Factory<MeshEffect>.Create("EF_KYZER_ASKILL_HIT", parent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false, true);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }
        
        public void PlayDavinActiveSkillHit()
        {
            string prefabName = "EF_davin_hit";
            var playingEffect = Factory<MeshEffect>.Create("EF_DAVIN_ASKILL_HIT", parent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false, true);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }
        
        /// <summary>
        /// Unlike the one-shot effects around it, this one is scaled by scaleRatio.
        /// </summary>
        public void PlayMoreSkillChargeTime()
        {
            string prefabName = "EF_state_lordFaint_loop";
            var playingEffect = Factory<MeshEffect>.Create("EF_MORE_CHARGE_TIME", parent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false, true);
            playingEffect.Scaling(scaleRatio);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }
        
        public void PlayHideTsubaki()
        {
            string prefabName = "EF_tsubaki_skillA_end";
            var playingEffect = Factory<MeshEffect>.Create("EF_HIDE_TSUBAKI", parent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false,true);
            // Moved under the map root object before Play, so it is no longer a child of this
            // player's parent.
            playingEffect.ChangeParent(MapRootObject.Instance.gameObject);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }
                
        /// <summary>
        /// Sets hitParent first, then asks the plugin how many drain positions object obj.id has. A
        /// count of zero or less returns without touching hpDrainEnergys.
        /// </summary>
        public void PlayHpDrain(GameObject hitParent, ref SusanooPlugin.MapObject obj)
        {
            this.hitParent = hitParent;
            int num = SusanooPlugin.GetDorainPositionSize(obj.id);
            if (num <= 0) 
            {
                return;
            }
            
            // A new list replaces any previous one, so Destory reaches only the energies from the
            // latest call.
            hpDrainEnergys = new List<MeshHpDrainEnergy>();
            Vector3[] positions = new Vector3[num];
            // The array is sized from the count above, and its first element is passed by ref
            // before the positions are read from it. A count of 3 creates three energies.
            SusanooPlugin.GetDorainPosition(obj.id, ref positions[0]);
            foreach (Vector3 pos in positions)
            {
                var playingEffect = Factory<MeshHpDrainEnergy>.Create("EF_HP_DRAIN", parent);
                playingEffect.Init(pos, PlayHpDrain, ref obj);
                playingEffect.Play();
                hpDrainEnergys.Add(playingEffect);
            }
        }
        
        /// <summary>
        /// Spawns a hit effect under hitParent instead of parent, using the same prefab as
        /// PlayHealSmall.
        /// </summary>
        private void PlayHpDrain()
        {
            string prefabName = "EF_ryzac_skillP_hit";
            var playingEffect = Factory<MeshEffect>.Create("EF_HP_DRAIN_HIT", hitParent);
            playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, 1, false, true);
            playingEffect.Play();
            createOrnaments.Add(playingEffect);
        }

        /// <summary>
        /// With already true, only prefabName is used, in OneTime mode with the single endOffset.
        /// Otherwise the whole prefabNames array plays in LastOneLoop mode with endOffsets, which
        /// is null unless the caller passes it. Both branches scale, play and register the effect
        /// before returning it, so callers only decide whether to keep the reference.
        /// </summary>
        private MeshEffect CreateConditionEffect(string prefabName, ref string[] prefabNames, string name, bool already, int endOffset = 1, int[] endOffsets = null)
        {
            var playingEffect = Factory<MeshEffect>.Create(name, parent);
            if (already)
            {
                playingEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, endOffset, false, true);
            }
            else
            {
                playingEffect.Init(prefabNames, MeshEffect.PlayMode.LastOneLoop, MeshEffect.PlayPositionMode.Bottom, -178.0f, parentFieldObjectSize, endOffsets, false, true);
            }

            playingEffect.Scaling(scaleRatio);

            playingEffect.Play();
            createOrnaments.Add(playingEffect);
            return playingEffect;        
        }
    }
}
