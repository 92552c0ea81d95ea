/*
 * Holds the fields of a migration-code verification reply. The constructor decodes the JSON once,
 * copies three string fields, and builds a Balance from the same JSON text.
 */
using System.Collections;

namespace QuaviNex
{
    public class MigrationCodeVerifyResult : PluginObjectBase
    {
        private static string KEY_MIGRATION_TOKEN = "migration_token";
        private static string KEY_SOURCE_UUID = "src_uuid";
        private static string KEY_SOURCE_XUID = "src_x_uid";

        private string mMigrationToken;
        private string mSourceUUID;
        private string mSourceXUID;
        private Balance mBalance;

        public MigrationCodeVerifyResult() { }
        /// <summary>
        /// Missing keys and non-string values both leave the matching field null. A reply that does
        /// not decode to an object leaves mJsonData null, so the first lookup throws.
        /// </summary>
        public MigrationCodeVerifyResult(string json)
        {
            mJsonData = GGLVendor.MiniJSON.JsonDecode(json) as Hashtable;

            mMigrationToken = mJsonData[KEY_MIGRATION_TOKEN] as string;
            mSourceUUID = mJsonData[KEY_SOURCE_UUID] as string;
            mSourceXUID = mJsonData[KEY_SOURCE_XUID] as string;
            mBalance = new Balance(json);
        }

        public string migrationToken
        {
            get { return mMigrationToken; }
        }

        public string sourceUUID
        {
            get { return mSourceUUID; }
        }

        public string sourceXUID
        {
            get { return mSourceXUID; }
        }

        public Balance balance
        {
            get { return mBalance; }
        }
    }
}
