/*
 * Tracks when the player's shield expires and which field objects were bought, each with its own
 * unlock time. Load builds the instance from server JSON; AddShield then replaces the record for
 * an object and extends the expiry by that object's duration from MasterShield.
 */
namespace Jalsato.Service.Susanoo.UserData
{
    using System.Collections.Generic;

    public class Shield
    {
        private long expireTime = 0;
        private List<PurchaseInfo> owned = new List<PurchaseInfo>();

        private Shield()
        {
        }

        public void AddShield(uint masterFieldObjectId, long now, long unlockTime)
        {
            // Only the first matching record is removed; the break also keeps foreach from
            // continuing over a list it just changed, which would throw.
            foreach (PurchaseInfo info in this.owned)
            {
                if (info.masterFieldObjectId == masterFieldObjectId)
                {
                    this.owned.Remove(info);
                    break;
                }
            }
            this.owned.Add(new PurchaseInfo(masterFieldObjectId, unlockTime));
            // An expired shield restarts from now and an active one stacks: with a duration of
            // 300, expireTime 1000 and now 900 gives 1300, while now 1200 gives 1500.
            if (this.expireTime < now)
            {
                this.expireTime = now + MasterShield.GetTimeByFieldObjectId(masterFieldObjectId);
            }
            else
            {
                this.expireTime += MasterShield.GetTimeByFieldObjectId(masterFieldObjectId);
            }
        }

        public long GetTimePurchased(uint masterFieldObjectId)
        {
            foreach (PurchaseInfo info in this.owned)
            {
                if (info.masterFieldObjectId == masterFieldObjectId)
                {
                    return info.unlockTime;
                }
            }
            // 0 means there is no record for this object.
            return 0L;
        }

        public static Shield Load(Jalsato.Ville.LitJson.JsonData data)
        {
            Shield shield = new Shield();
            // A null key leaves expireTime at 0 or the list empty.
            if (data["shield_expire_time"] != null)
            {
                shield.expireTime = (long) data["shield_expire_time"];
            }
            if (data["shield"] != null)
            {
                for (int i = 0; i < data["shield"].Count; i++)
                {
                    Jalsato.Ville.LitJson.JsonData shieldData = data["shield"][i];
                    long unlockTime = (long) shieldData["unlock_time"];
                    shield.owned.Add(new PurchaseInfo((uint) shieldData["master_field_object_id"], unlockTime));
                }
            }
            return shield;
        }

        public long ExpireTime
        {
            get
            {
                return this.expireTime;
            }
        }

        public class PurchaseInfo
        {
            public readonly uint masterFieldObjectId;
            public readonly long unlockTime;

            public PurchaseInfo(uint masterFieldObjectId, long unlockTime)
            {
                this.masterFieldObjectId = masterFieldObjectId;
                this.unlockTime = unlockTime;
            }
        }
    }
}
