/*
 * Represents one treasure box entry: JsonMapper fills the public snake_case fields from each
 * treasure_queue element, and the comma-separated prize id strings are parsed lazily into cached
 * uint lists. Load keeps the array order in the returned queue, and the other members answer
 * questions about opened prizes and orb use.
 */
namespace Jalsato.Service.Susanoo.UserData
{
    using Jalsato.Ville.LitJson;
    using System;
    using System.Collections.Generic;

    public class TreasureQueue
    {
        public ulong id;
        public BoxType box_rarity;
        public int available_orb_relottery_count;
        public string contain_prize_ids;
        /// <summary>
        /// Filled on first access of Contained and Opened; later edits to the string fields are not
        /// picked up.
        /// </summary>
        private List<uint> contained;
        private List<uint> opened;
        public string opened_prize_ids;
        public Status status;
        public uint stock_prize_id;

        /// <summary>
        /// Expects comma-separated unsigned integers. An empty or missing string gives an
        /// empty list.
        /// </summary>
        private List<uint> ToList(string source)
        {
            List<uint> list = new List<uint>();
            if (string.IsNullOrEmpty(source))
            {
                return list;
            }
            // Example: "3,7,12" gives [3, 7, 12]; any piece that is not a plain unsigned number,
            // such as the empty piece in "1,,2", makes uint.Parse throw.
            string[] strArray = source.Split(',');
            for (int i = 0; i < strArray.Length; i++)
            {
                list.Add(uint.Parse(strArray[i]));
            }
            return list;
        }

        public override string ToString()
        {
            return string.Format("id={0}, status={1}, box_rarity={2}, stock_prize_id={3}, contain_prize_ids={4}, opened_prize_ids={5}", new object[] { this.id, this.status, this.box_rarity, this.stock_prize_id, this.contain_prize_ids, this.opened_prize_ids });
        }

        public bool IsOpenedPrize(uint id)
        {
            // The stock prize counts as not opened even when its id is in the opened list.
            return (this.Opened.Contains(id) && (id != this.stock_prize_id));
        }

        public static Queue<TreasureQueue> Load(string json)
        {
            return Load(JsonMapper.ToObject(json));
        }

        public static Queue<TreasureQueue> Load(JsonData data)
        {
            Queue<TreasureQueue> queue = new Queue<TreasureQueue>();
            if (data["treasure_queue"] != null)
            {
                for (int i = 0; i < data["treasure_queue"].Count; i++)
                {
                    // Each element is serialized back to text so the generic mapper can build a
                    // TreasureQueue from it; a null treasure_queue entry gives an empty queue.
                    queue.Enqueue(JsonMapper.ToObject<TreasureQueue>(data["treasure_queue"][i].ToJson()));
                }
            }
            return queue;
        }

        private List<uint> Opened
        {
            get
            {
                if (this.opened == null)
                {
                    this.opened = this.ToList(this.opened_prize_ids);
                }
                return this.opened;
            }
        }

        private List<uint> Contained
        {
            get
            {
                if (this.contained == null)
                {
                    this.contained = this.ToList(this.contain_prize_ids);
                }
                return this.contained;
            }
        }

        public int OpenedCount
        {
            get
            {
                return this.Opened.Count;
            }
        }

        public bool IsOpened
        {
            get
            {
                return (this.status == Status.Open);
            }
        }

        public List<uint> ContainedIdList
        {
            get
            {
                // Returns the cached list itself, so changes made by the caller alter what later
                // calls see.
                return this.Contained;
            }
        }

        public bool CanUseOrb
        {
            get
            {
                // Example: with a count of 2, two opened prizes still allow an orb and a third
                // does not.
                return (this.available_orb_relottery_count >= this.OpenedCount);
            }
        }

        public enum BoxType
        {
            Wood,
            Silver,
            Gold,
            Crystal
        }

        public enum Status
        {
            Close,
            Open
        }
    }
}
