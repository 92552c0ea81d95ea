/*
 * Drives one projectile's visuals on the map: a bullet, a muzzle flash and a hit effect, each a
 * MeshProjectile created under the map root. Standby creates them, and StandbyOK reports when all
 * three are ready. After that, each shot calls Init with its attacker, target and plugin
 * projectile record, calls Update each frame with the same record, and calls Delete when the shot
 * ends. Refresh hides everything and Destroy frees the objects. Between calls the class keeps the
 * last seen position, the last bullet world position and a step counter that moves the sprite
 * offset from the attacker's firing point to the target's hit point.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	public class Projectile
	{
	    private const float ZPOS_MAGNITUDE_COEFFICIENT = 1.2f;
	    private const float SCALE_MAGNITUDE_COEFFICIENT = 0.028f;

		private FieldObject attacker = null;
		private FieldObject target = null;
		
		private MeshProjectile bullet = null;
		private MeshProjectile muzzle = null;
		private MeshProjectile bulletHit = null;
		
		private float scaleMagnification = 0f;
	    private float zPosMagnification = 0f;
		private float coefficientOfPriority = 0f;
		private bool isCritical = false;
		private string attackerName = null;
		
		// 座標関連
		private Vector3 prevPosition;
		private Vector3 prevWorldPosition;
		private float fireOffsetPositionX = 0f;
		private float fireOffsetPositionY = 0f;
		private float targetOffsetPositionX = 0f;
		private float targetOffsetPositionY = 0f;
		private float hitInterval = 0f;
		private float hitIntervalCounter = 0f;
		
		private bool isBulletHit = false;
		private bool isPlayMuzzule = false;
		
		
		// 初期化
		public Projectile()
		{
		    return;
		}
		
		
		public void Scramble()
		{
			coefficientOfPriority = -198f;
			
			bullet = Factory<MeshProjectile>.Create("BULLET",	MapRootObject.Instance.gameObject);
			bullet.Init("bullet");
			
			muzzle = Factory<MeshProjectile>.Create("MUZZLE",	MapRootObject.Instance.gameObject);
			muzzle.Init("muzzle");
			
			bulletHit = Factory<MeshProjectile>.Create("BULLET_HIT",	MapRootObject.Instance.gameObject);
			bulletHit.Init("hit");
			
			return;
		}
		
		
		public void Standby()
		{
			Scramble();
			
			bullet.Standby();
			muzzle.Standby();
			bulletHit.Standby();
			
			return;
		}
		
		
		/// <summary>
		/// True only when all three effects report ready; the first one that is not ready returns
		/// false at once.
		/// </summary>
		public bool StandbyOK()
		{
			if (bullet.StandbyOK()     == false) { return false; }
			if (muzzle.StandbyOK()     == false) { return false; }
			if (bulletHit.StandbyOK()  == false) { return false; }
			
			return true;
		}
		
		
		// パラメータの初期化
		private void InitParam()
		{
			prevPosition = Vector3.zero;
			prevWorldPosition = Vector3.zero;
			
			fireOffsetPositionX = 0f;
			fireOffsetPositionY = 0f;
			targetOffsetPositionX = 0f;
			targetOffsetPositionY = 0f;
			hitInterval = 0f;
			hitIntervalCounter = 0f;
			
			isBulletHit = false;
			isPlayMuzzule = false;
			
			bullet.InitParam();
			
			return;
		}
		
		
		// リセット
		public void Init(FieldObject attacker, FieldObject target, ref SusanooPlugin.ProjectileObject obj)
		{
			// Clears position, offset, counter and flag state left from any earlier shot before
			// the new values are set.
			InitParam();
			
			this.attacker = attacker;
			this.target = target;

			// 攻撃エフェクトの使用テーブルに攻撃者のエフェクトが存在しないなら"other"にフォールバック
			// 主に親衛隊からのプロジェクタイルの場合など
			attackerName = attacker.GetFieldObjectName();
			if(MapEngine.projectileEffectTable[attackerName] == null) {
			    attackerName = "other";
			}

			this.coefficientOfPriority = -198f;
			
			this.isCritical = attacker.IsCritical();
			// Depth is stretched by 1.2 to the power of the orbit type, so orbit type 2 multiplies
			// z by 1.44 and type 0 leaves it unchanged.
			zPosMagnification = Mathf.Pow(ZPOS_MAGNITUDE_COEFFICIENT, obj.orbitType);
			
			scaleMagnification = 1f;
			
			MasterFieldMilitary.Element militaryData = MasterFieldMilitary.Get((uint)obj.militaryLevelId);
			if (militaryData != null) {
				MasterFieldMilitaryProjectile.Element projectileData = MasterFieldMilitaryProjectile.Get(militaryData.MasterFieldMilitaryProjectileId);
				if (projectileData != null) {
					// A Speed of 50 gives 0.028 × 50 = 1.4, used later as the divisor for the
					// bullet's stretch; if either master lookup fails the value stays 1.
					scaleMagnification = SCALE_MAGNITUDE_COEFFICIENT * projectileData.Speed;
				}
			}
			
			// Places the bullet before it is played; this first placement passes false, so the
			// muzzle is not shown yet.
			InitTransform(ref obj);
			
			bullet.Play(attackerName);
			bullet.Appear();
			
			isBulletHit = false;

			return;
		}
		
		
		// 更新
		public void Update(ref SusanooPlugin.ProjectileObject obj)
		{
			UpdateTransform(ref obj);
			UpdateBulletHit(ref obj);
			
			return;
		}
		
		
		// 消滅
		public void Delete() {
			bullet.Refresh();
			bullet.Disappear();
			
			muzzle.Refresh();
			muzzle.Disappear();
			
			// A shot removed before it reached its target still shows an impact, at the last
			// position it was drawn.
			if (isBulletHit == false) {
				BulletHit(prevPosition);
				isBulletHit = true;
			}
			
			return;
		}
		
		
		// リフレッシュ
		public void Refresh()
		{
			bullet.Disappear();
			bullet.Refresh();
			
			muzzle.Disappear();
			muzzle.Refresh();
			
			bulletHit.Disappear();
			bulletHit.Refresh();
			
			return;
		}
		
		
		// 削除
		public void Destroy() {
			if (bullet != null) {
				bullet.Refresh();
				FieldObject.GameObjectDestroy(bullet);
			}
			if (muzzle != null) {
				muzzle.Refresh();
				FieldObject.GameObjectDestroy(muzzle);
			}
			if (bulletHit != null) {
				bulletHit.Refresh();
				FieldObject.GameObjectDestroy(bulletHit);
			}
			
			return;
		}
		
		
		// 座標の初期化
		private void InitTransform(ref SusanooPlugin.ProjectileObject obj) {
			attacker.GetOffsetPositionByTrigger(out fireOffsetPositionX, out fireOffsetPositionY);
			target.GetOffsetPositionByHit(out targetOffsetPositionX, out targetOffsetPositionY);

			// Number of steps the offset blend spreads over; for example, a shot fired at frame 10
			// that reaches at frame 25 gives 15.
			hitInterval = obj.reachFrame - obj.fireFrame;
			hitIntervalCounter = 0f;
			
			// Zero here means the first bullet angle is measured from the world origin.
			prevWorldPosition = Vector3.zero;
			
			SetTransform(false, ref obj);
			
			return;
		}
		
		
		// 座標の更新
		private void UpdateTransform(ref SusanooPlugin.ProjectileObject obj)
		{
			// Nothing is redrawn while the plugin position is unchanged, which also keeps the
			// blend counter from advancing. The muzzle is shown only on the first position change
			// after Init, because SetTransform then sets isPlayMuzzule.
			if (prevPosition != obj.position) {
				SetTransform(!isPlayMuzzule, ref obj);
			}
			
			return;
		}
		
		
		// 座標へ反映
		private void SetTransform(bool updateMuzzule, ref SusanooPlugin.ProjectileObject obj) {
			// This local and the prevPosition and prevWorldPosition locals below shadow the fields
			// of the same names; the fields are written only at the end of the method.
			Vector3 position = new Vector3(	obj.position.x,
											obj.position.y,
											obj.position.z * this.zPosMagnification);
			
			Vector3 prevPosition = new Vector3(	obj.previousPosition.x,
												obj.previousPosition.y,
												obj.previousPosition.z * this.zPosMagnification);

			var worldPosition = MeshGameObject.ReflectGridZ(position);
			var prevWorldPosition = MeshGameObject.ReflectGridZ(prevPosition);

			// The distance between the reflected current and previous positions, divided by
			// scaleMagnification, becomes the bullet's Y stretch; for example, 2.8 units with a
			// magnification of 1.4 gives 2.
			var worldSqrDistance = (worldPosition - prevWorldPosition).magnitude / this.scaleMagnification;

			// 距離が0(とても近い)なら1にあげる
			if(worldSqrDistance < 1f &&  attacker.GetFieldObjectId() == 305000) {
                worldSqrDistance = 1f;
            }

			bullet.ScalingY(worldSqrDistance);
			
			bullet.Move(position, coefficientOfPriority, GetOffsetPosition(hitInterval, hitIntervalCounter));
			
			Vector3 bulletWorldPosition = bullet.GetWorldPosition();
			// The angle uses the field, which holds the bullet's world position from the previous
			// call, not the local reflected previous position.
			float angle = FieldObject.GetAngleByWorldPosition(this.prevWorldPosition, bulletWorldPosition);
			bullet.Rotation(angle);
			
			if (updateMuzzule) {
				muzzle.Rotation(angle);
				muzzle.Move(position, coefficientOfPriority, GetOffsetPosition(hitInterval, hitIntervalCounter));
				
				muzzle.Play(this.attackerName);
				muzzle.Appear();
				
				isPlayMuzzule = true;
			}
			
			// Counts calls that moved the bullet, not frames.
			hitIntervalCounter++;
			
			this.prevPosition = obj.position;
			this.prevWorldPosition = bulletWorldPosition;
			
			return;
		}
		
		
		// Bullet命中の更新
		private void UpdateBulletHit(ref SusanooPlugin.ProjectileObject obj)
		{
			if (isBulletHit == false) {
				// Runs once, when the plugin reports the projectile at its destination; Unity's
				// Vector3 equality tolerates tiny differences.
				if (obj.position == obj.to) {
					BulletHit(obj.position);
					isBulletHit = true;
				}
			}
			return;
		}
		
		
		// Bullet命中
		private void BulletHit(Vector3 position)
		{
			// Passing hitInterval as both arguments gives the full target hit offset.
			bulletHit.Move(position, coefficientOfPriority, GetOffsetPosition(hitInterval, hitInterval));
			
			if (isCritical) {
				// Critical hits double the hit effect's scale.
				bulletHit.Scaling(2f);
			}
			
			bulletHit.Play(this.attackerName);
			bulletHit.Appear();
			
			// 中将リスワールが攻撃する際は画面が揺れる
			if(attacker.GetFieldObjectId() == 305000) {
				MapCamera.Instance.StartShake(0, false);
			}

			return;
		}
		
		
		// オフセット位置取得
		private Vector3 GetOffsetPosition(float interval, float intervalCounter)
		{
			// A zero interval would divide by zero, so no offset is applied.
			if (interval == 0f) {
				return Vector3.zero;
			}
			// Linear blend from firing offset to target offset: with interval 10 and counter 5
			// both weights are 0.5, giving the midpoint, while counter 0 gives the firing offset.
			float a = (interval - intervalCounter) / interval;
			float b = intervalCounter / interval;
			float offsetPositionX = (this.targetOffsetPositionX * b) + (this.fireOffsetPositionX * a);
			float offsetPositionY = (this.targetOffsetPositionY * b) + (this.fireOffsetPositionY * a);
			
			return new Vector3(offsetPositionX, offsetPositionY, 0f);
		}
	}
}
