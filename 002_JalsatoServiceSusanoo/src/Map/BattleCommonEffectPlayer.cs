/*
 * Builds and plays the battle visual effects tied to one field object: summon circle,
 * self-destruct blast, death, building break, resource spread, hit sparks, directional
 * attack-motion effects and a muzzle effect. Each effect is a MeshEffect made through Factory
 * under the parent. Its prefab name is fixed or read from MapEngine tables keyed by the object's
 * name or by a shared row such as "soldier". Each effect is added to createOrnaments, and most
 * start hidden. Init methods can be called ahead of time, and the Play methods for kept effects
 * create them when their field is null. Destory nulls every effect reference, so a later Play call
 * builds the effect again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Battle用共通ParticleSystem制御クラス
	/// </summary>
	public class BattleCommonEffectPlayer : OrnamentPlayer
	{
		//クリティカルヒット時の拡大率
		public const float CRITICAL_HIT_SCALE = 2.0f;

		private MeshEffect summon;
		private MeshEffect suicide;
		private MeshEffect dead;
		private MeshEffect broken;
		private MeshEffect spreadMateriaEffect;
		private MeshEffect spreadOrbEffect;
		/// <summary>
		/// hit is the plain hit and specialHit the one used for special attacks, both made by
		/// InitAttackHit(string, string); hit1 to hit3 are only made by InitSoldierAttackHit and,
		/// together with hit, form four random variations.
		/// </summary>
		private MeshEffect hit;
		private MeshEffect hit1;
		private MeshEffect hit2;
		private MeshEffect hit3;
		private MeshEffect specialHit;
		/// <summary>
		/// True only after InitSoldierAttackHit; every call of InitAttackHit(string, string) sets
		/// it back to false.
		/// </summary>
		private bool hasVariation;
		/// <summary>
		/// Key is (prefab name with "_" and direction appended, isSpecial); Tuple compares by
		/// value, so a tuple built fresh in PlayAttackMotion finds the stored entry.
		/// </summary>
		private Dictionary<Tuple<string, bool>, MeshEffect> motionEffects;
		/// <summary>
		/// Last motion effect played, kept only so StopAttackMotion can hide it.
		/// </summary>
		private MeshEffect playMotionEffect;

		public BattleCommonEffectPlayer(GameObject parent, string fieldObjectName, float parentSize)
			: base(parent, fieldObjectName, parentSize)
		{
		}

		public override void Destory()
		{
			// Base cleanup runs first; the fields are nulled after it.
			base.Destory();

			summon = null;
			suicide = null;
			dead = null;
			broken = null;
			spreadOrbEffect = null;
			spreadMateriaEffect = null;
			hit = null;
			hit1 = null;
			hit2 = null;
			hit3 = null;
			specialHit = null;
			motionEffects = null;
			playMotionEffect = null;
		}


		#region ===== 召喚 =====

		public void InitSoldierSummon()
		{
			// Uses the shared "soldier" row whatever this object's name is, while the overload
			// below reads the object's own row.
			string ringPrefabName = MapEngine.battleEffectTable["soldier"]["summon"].ToString();
			InitSummon(ringPrefabName);
		}

		public void InitSummon()
		{
			string ringPrefabName = MapEngine.battleEffectTable[parentFieldObjectName]["summon"].ToString();
			InitSummon(ringPrefabName);
		}

		/// <summary>
		/// 召喚サークルエフェクトを初期化する。
		/// </summary>
		/// <param name="prefabName">Prefabの名前</param>
		private void InitSummon(string prefabName)
		{
			summon = Factory<MeshEffect>.Create("EF_SUMMON", parent);
			summon.Init(prefabName, MeshEffect.PlayMode.OneTimeReuse, MeshEffect.PlayPositionMode.Bottom, 
				-148f, parentFieldObjectSize);
			// Created hidden; PlaySummon makes it appear.
			summon.Disappear();
			createOrnaments.Add(summon);
		}

		/// <summary>
		/// 召喚サークルエフェクトを再生する。
		/// </summary>
		public void PlaySummon()
		{
			//未初期化なら初期化する
			if(summon == null)
			{
				// Lazy creation always reads the object's own table row, not the "soldier" row.
				InitSummon();
			}

			//OrnamentがObjectのXZ平面に相対表示されている＆ObjectがGridの中心にいない可能性があるので、
			//いったんつかわれているFieldを親にする
			summon.ChangeParent(parent.gameObject);
			// Zeroing the local position while the effect is under the object puts it at the
			// object's origin before it is moved under the map root.
			summon.gameObject.transform.localPosition = Vector3.zero;
			//あとはMapEngineにつける
			summon.ChangeParent(MapRootObject.Instance.gameObject);
			//前後関係：SimpleOrnamentを先に出し、後でエフェクトを出す
			summon.SetPriorty();
			summon.Play();
			summon.Appear();
		}

		#endregion

		#region ===== 爆弾解除 =====

		/// <summary>
		/// BattleObjectがDeadになった時のエフェクトを再生する。
		/// </summary>
		/// <param name="isSuicide">爆弾が自爆ならtrue</param>
		public void PlayDead(bool isSuicide)
		{
			//自爆エフェクトとかぶせて出す
			if(isSuicide)
			{
				// isSuicide picks the self-destruct blast; otherwise the death effect plays.
				PlaySuicideBombEffect();
			}
			//死ぬ時用エフェクトを出す
			else
			{
				PlayDeadEffect();
			}
		}

		#region 自爆

		/// <summary>
		/// 自爆エフェクトを初期化する。
		/// </summary>
		public void InitSuicideBombEffect()
		{
			// The prefab is fixed here and is not read from battleEffectTable.
			string prefabName = "EF_element_bomb";

			suicide = Factory<MeshEffect>.Create("EF_SUICIDE", parent);
			suicide.Init(prefabName, MeshEffect.PlayMode.OneTimeReuse, MeshEffect.PlayPositionMode.Center, 
				-198f, parentFieldObjectSize);
			suicide.Disappear();
			createOrnaments.Add(suicide);
		}

		/// <summary>
		/// 自爆エフェクトを再生する。
		/// </summary>
		private void PlaySuicideBombEffect()
		{
			//未初期化なら
			if(suicide == null)
			{
				InitSuicideBombEffect();
			}

			// Same reparent sequence as PlaySummon: parent to the object, zero the position, then
			// move under the map root.
			suicide.ChangeParent(parent.gameObject);
			suicide.gameObject.transform.localPosition = Vector3.zero;
			suicide.ChangeParent(MapRootObject.Instance.gameObject);
			suicide.SetPriorty();
			suicide.Play();
			suicide.Appear();
		}

		#endregion

		#region DEAD

		public void InitSoldierDeadEffect()
		{
			string prefabName = MapEngine.battleEffectTable["soldier"]["death"].ToString();
			InitDeadEffect(prefabName);
		}

		public void InitDeadEffect()
		{
			string prefabName = MapEngine.battleEffectTable[parentFieldObjectName]["death"].ToString();
			InitDeadEffect(prefabName);
		}

		/// <summary>
		/// 死ぬ時のエフェクトを初期化する。
		/// </summary>
		/// <param name="prefabName">Prefab名</param>
		private void InitDeadEffect(string prefabName)
		{
			dead = Factory<MeshEffect>.Create("EF_DEATH", parent);
			dead.Init(prefabName, MeshEffect.PlayMode.OneTimeReuse, MeshEffect.PlayPositionMode.Center, 
				-148f, parentFieldObjectSize);
			dead.Disappear();
			createOrnaments.Add(dead);
		}
		
		/// <summary>
		/// 死ぬ時のエフェクトを再生する。
		/// </summary>
		private void PlayDeadEffect()
		{
			//未初期化ならしておく
			if(dead == null)
			{
				InitDeadEffect();
			}
			
			// Unlike summon and suicide, the death effect stays under the parent and is not
			// repositioned before it plays.
			dead.Play();
			dead.Appear();
		}

		#endregion
		#endregion

		#region ===== 建物体力0 =====

		public void InitBreak()
		{
			string prefabName = string.Empty;

			// When buildingEffectTable has no entry for this object's name, the shared "other" row
			// supplies the break prefab.
			if(MapEngine.buildingEffectTable[parentFieldObjectName] == null)
			{
				prefabName = MapEngine.buildingEffectTable["other"]["break"].ToString();
			}
			else
			{
				prefabName = MapEngine.buildingEffectTable[parentFieldObjectName]["break"].ToString();
			}
			broken = Factory<MeshEffect>.Create("EF_BREAK", parent);
			broken.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Center, 
				-148f, parentFieldObjectSize);
			broken.Disappear();
			createOrnaments.Add(broken);
		}

		/// <summary>
		/// HPが0になった時のエフェクトを再生する。
		/// </summary>
		public void PlayBreak()
		{
			//初期化されていないなら初期化しておく
			if(broken == null || broken.gameObject == null)
			{
				// Also rebuilds when the effect object is gone even though the field is still set.
				InitBreak();
			}

			broken.Play();
			broken.Appear();
		}
		#endregion

		#region ===== 資源散布 =====
		
		public void PlaySpreadResource(bool isMateria, int volume)
		{
			// isMateria routes to the materia effect; false routes to the orb effect.
			if(isMateria)
			{
				PlaySpreadMateria(volume);
			}
			else
			{
				PlaySpreadOrb(volume);
			}
		}

		/// <summary>
		/// マテリア散布のエフェクトを再生する。
		/// </summary>
		private void PlaySpreadMateria(int volume)
		{
			//二重にエフェクト出すとバグるので
			if(spreadMateriaEffect == null || spreadMateriaEffect.gameObject == null)
			{
				//エフェクト名
				string prefabName = "EF_materiaStorage_get_0" + volume.ToString() + "_CM";
				
				//Prefabをくっつける
				spreadMateriaEffect = Factory<MeshEffect>.Create("EF_MATERIA", parent);
				// The name puts the volume after a literal 0, so volume 3 gives
				// "EF_materiaStorage_get_03_CM". While the previous effect and its gameObject
				// still exist, the whole call does nothing, including the sound. The new effect
				// plays right away without Disappear or Appear.
				spreadMateriaEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Center, 
					-148f, parentFieldObjectSize);
				spreadMateriaEffect.Play();
				createOrnaments.Add(spreadMateriaEffect);

				//SE再生
				//マテリア散布SEは2012002
				SusanooSoundEngine.GetInstance().Play(2012002);
			}
		}

		/// <summary>
		/// オーブ散布のエフェクトを再生する。
		/// </summary>
		private void PlaySpreadOrb(int volume)
		{
			//二重にエフェクト出すとバグるので
			if(spreadOrbEffect == null || spreadOrbEffect.gameObject == null)
			{
				//エフェクト名
				string prefabName = "EF_orbStorage_get_0" + volume.ToString() + "_CM";
				
				//Prefabをくっつける
				spreadOrbEffect = Factory<MeshEffect>.Create("EF_MATERIA", parent);
				// Same pattern for orbs: volume 1 gives "EF_orbStorage_get_01_CM".
				spreadOrbEffect.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Center, -148f, parentFieldObjectSize);
				spreadOrbEffect.Play();
				createOrnaments.Add(spreadOrbEffect);
				
				//SE再生
				//オーブ散布SEは1903002
				SusanooSoundEngine.GetInstance().Play(1903002);
			}
		}

		#endregion

		#region ===== ヒット演出 =====

		/// <summary>
		/// ヒットエフェクトをつくる
		/// </summary>
		/// <param name="prefabName"></param>
		/// <param name="ef">つくったエフェクト</param>
		private void MakeHit(string prefabName, ref MeshEffect ef)
		{
			// The new effect is written back through ref into the caller's field. It is moved
			// under the map root at once, so PlayAttackHit places it by world position.
			ef = Factory<MeshEffect>.Create("EF_ATTACK_HIT", parent);
			ef.Init(prefabName, MeshEffect.PlayMode.OneTimeReuse, MeshEffect.PlayPositionMode.Bottom, 
				-198f, parentFieldObjectSize);
			ef.ChangeParent(MapRootObject.Instance.gameObject);
			ef.Disappear();
			createOrnaments.Add(ef);
		}

		public void InitSoldierAttackHit()
		{
			string prefabName1 = MapEngine.battleEffectTable["soldier"]["hit1"].ToString();
			string prefabName2 = MapEngine.battleEffectTable["soldier"]["hit2"].ToString();
			// Sets hit and specialHit from the "hit1" and "hit2" rows; the three variations below
			// are named by appending a digit to the "hit1" name, so "H" gives "H1", "H2" and "H3".
			InitAttackHit(prefabName1, prefabName2);

			string bufName = prefabName1;
			bufName += "1";
			MakeHit(bufName, ref hit1);
			bufName = prefabName1;
			bufName += "2";
			MakeHit(bufName, ref hit2);
			bufName = prefabName1;
			bufName += "3";
			MakeHit(bufName, ref hit3);

			// Set after InitAttackHit(string, string), which clears it, so the random choice is
			// enabled.
			hasVariation = true;
		}

		public void InitAttackHit()
		{
			string prefabName1 = MapEngine.battleEffectTable[parentFieldObjectName]["hit1"].ToString();
			string prefabName2 = MapEngine.battleEffectTable[parentFieldObjectName]["hit2"].ToString();
			InitAttackHit(prefabName1, prefabName2);

		}


		/// <summary>
		/// Attackヒットエフェクトを初期化する。
		/// </summary>
		/// <param name="prefabName"></param>
		private void InitAttackHit(string prefabName1, string prefabName2)
		{
			// An object-specific init turns variations off even if they were enabled earlier.
			hasVariation = false;
			MakeHit(prefabName1, ref hit);
			MakeHit(prefabName2, ref specialHit);
		}

		/// <summary>
		/// Attackヒットエフェクトを再生する。
		/// </summary>
		/// <param name="hitPos">ヒット位置</param>
		/// <param name="isCritical">クリティカル時はtrue</param>
		public void PlayAttackHit(Vector3 hitPos, bool isCritical, bool isSpecial)
		{
			if(hit == null || hit.gameObject == null|| specialHit == null || specialHit.gameObject == null)
			{
				// Lazy init uses the object's own row and leaves hasVariation false.
				InitAttackHit();
			}

			MeshEffect ef;

			//必殺技
			if(isSpecial)
			{
				// A special attack takes priority over the random variation.
				ef = specialHit;
			}
			//バリエーションあり
			else if(hasVariation)
			{
				//ランダム
				int prob = UnityEngine.Random.Range(0, 4);
				// Integer Random.Range excludes its maximum, so prob is 0 to 3 and each of the
				// four effects has an equal chance; 3 falls to default and picks hit3.
				switch(prob)
				{
				case 0:
					ef = hit;
					break;
				case 1:
					ef = hit1;
					break;
				case 2:
					ef = hit2;
					break;
				default:
					ef = hit3;
					break;
				}
			}
			//バリエーションなし
			else
			{
				ef = hit;
			}

			//クリティカル
			if(isCritical)
			{
				// A critical hit doubles the size through CRITICAL_HIT_SCALE (2.0).
				ef.Scaling(CRITICAL_HIT_SCALE);
			}
			//通常時は等倍に戻す
			else
			{
				// The same instances serve every hit, so each call sets the scale explicitly.
				ef.Scaling(1.0f);
			}

			// Placed at the world hit position before it plays.
			ef.MoveWorldPosition(hitPos);
			ef.Play();
			ef.Appear();
		}

		#endregion

		#region ===== 攻撃モーション演出 =====

		public void InitAttackMotion()
		{
			// Builds 12 effects: six directions with the "motion1" prefab under isSpecial false
			// and six with "motion2" under true. Because the bool is part of the key, the keys
			// stay distinct even if both rows name the same prefab.
			motionEffects = new Dictionary<Tuple<string, bool>, MeshEffect>();

			//攻撃１
			string prefabName = MapEngine.battleEffectTable[parentFieldObjectName]["motion1"].ToString();
			InitAttackMotion(prefabName, "BL", false);
			InitAttackMotion(prefabName, "BR", false);
			InitAttackMotion(prefabName, "FL", false);
			InitAttackMotion(prefabName, "FR", false);
			InitAttackMotion(prefabName, "L", false);
			InitAttackMotion(prefabName, "R", false);
			
			prefabName = MapEngine.battleEffectTable[parentFieldObjectName]["motion2"].ToString();
			InitAttackMotion(prefabName, "BL", true);
			InitAttackMotion(prefabName, "BR", true);
			InitAttackMotion(prefabName, "FL", true);
			InitAttackMotion(prefabName, "FR", true);
			InitAttackMotion(prefabName, "L", true);
			InitAttackMotion(prefabName, "R", true);
		}

		private void InitAttackMotion(string prefabName, string direction, bool isSpecial)
		{
			// The direction suffix is part of both the prefab name and the key, so "P" with "FL"
			// becomes key ("P_FL", false).
			prefabName += "_" + direction;
			Tuple<string, bool> key = new Tuple<string, bool>(prefabName, isSpecial);

			MeshEffect ef = Factory<MeshEffect>.Create("EF_MOTION_" + direction, parent);
			ef.Init(prefabName, MeshEffect.PlayMode.OneTimeReuse, MeshEffect.PlayPositionMode.Center, 
				-198f, parentFieldObjectSize);
			ef.Disappear();
			// Dictionary.Add throws on a duplicate key; InitAttackMotion() starts from a new
			// dictionary, so each pair is added once per call.
			motionEffects.Add(key, ef);
			createOrnaments.Add(ef);
		}

		public void PlayAttackMotion(string direction, bool isSpecial)
		{
			if(motionEffects == null)
			{
				// Lazy init creates all 12 directional effects at once.
				InitAttackMotion();
			}


			//アタック１が必殺ならちゃんとそっちを再生する
			string prefabName = MapEngine.battleEffectTable[parentFieldObjectName]["motion1"].ToString();
			// effectKeyName selects the ATTACK1 or ATTACK2 section of effectParamTable for the
			// chosen prefab.
			string effectKeyName = "ATTACK1";

			if(isSpecial)
			{
				prefabName = MapEngine.battleEffectTable[parentFieldObjectName]["motion2"].ToString();
				effectKeyName = "ATTACK2";
			}

			//次のモーションが始まるまでの遅延時間取得
			float delay = 0;
			if(MapEngine.effectParamTable[prefabName] != null && 
			   MapEngine.effectParamTable[prefabName][effectKeyName] != null)
			{
				// If the prefab or its section has no entry, the delay stays 0.
				delay = (float)MapEngine.effectParamTable[prefabName][effectKeyName]["delay"];
			}

			prefabName += "_" + direction;
			Tuple<string, bool> dic = new Tuple<string, bool>(prefabName, isSpecial);
			// direction must be one of BL, BR, FL, FR, L or R; any other value is not a key, and
			// the Dictionary indexer then throws KeyNotFoundException.
			playMotionEffect = motionEffects[dic];

			// The delay read above is passed to Play.
			playMotionEffect.Play(delay);
			playMotionEffect.Appear();
		}

		public void StopAttackMotion()
		{
			//キャラが死んだ時などに止めて隠す、次にplayするまで処理が走らないので全部止まる
			if(playMotionEffect != null)
			{
				// Only the most recently played motion is hidden, and clearing the field makes a
				// second call do nothing.
				playMotionEffect.Disappear();
				playMotionEffect = null;
			}
		}

		/// <summary>
		/// ダークマージの魔弾用エフェクトを再生する。
		/// </summary>
		/// <param name="worldPosition">エフェクトの発生場所</param>
		public void PlayDarkMageMuzzle(Vector3 worldPosition)
		{
			// Always reads the "dark_soldier_mage" row whatever this object is. Each call makes a
			// new effect that is not kept in a field.
			string prefabName = MapEngine.battleEffectTable["dark_soldier_mage"]["motion1"].ToString();

			MeshEffect ef = Factory<MeshEffect>.Create("EF_MUZZLE", parent);
			ef.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, 
				-198f, parentFieldObjectSize);
			ef.MoveWorldPosition(worldPosition);
			ef.Play();
			createOrnaments.Add(ef);
		}
		#endregion
	}
}
