/*
 * Parses the "transactions" array into Transaction objects in order, leaving the list empty when
 * the key is missing or not an array; getTransactions returns the internal list itself, not a
 * copy.
 */
using System.Collections;
using System.Collections.Generic;

namespace QuaviNex
{
	/// <summary>
	/// Purchase and consumption history.
	/// </summary>
	public class TransactionHistory : PluginObjectBase
	{
		private const string KEY_TRANSACTIONS = "transactions";

		private List<Transaction> mTransactions = new List<Transaction>();

		public TransactionHistory(string json) : base(json)
		{
			ArrayList transactions = mJsonData[KEY_TRANSACTIONS] as ArrayList;
			if (transactions != null)
			{
				foreach (object transaction in transactions)
				{
					mTransactions.Add(new Transaction(transaction as Hashtable));
				}
			}
		}

		public List<Transaction> getTransactions()
		{
			return mTransactions;
		}
	}
}
