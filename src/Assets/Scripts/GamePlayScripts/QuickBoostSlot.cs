/*
 * Holds one timed boost for a slot and, for instant-money boosts, pays its money out across the
 * boost's duration. Activation looks the boost up and starts a countdown in seconds. The caller
 * drives UpdateQuickBoost with deltaTime; it pays out about once a second and ends the boost once
 * the countdown drops below zero, paying any leftover. Slot state can be saved to a SaveGame
 * record and restored from it or from older per-key values. Restoring a slot whose ID is empty or
 * unknown ends the boost.
 */
using UnityEngine;

public class QuickBoostSlot : MonoBehaviour
{
	private bool m_HasQuickBoost = false;
	private bool m_ReceiveMoneyOverTime = false;
	private uint m_AmountOfMoneyRemaining = 0;

	private float m_QuickBoostDuration = -1f;
	private float m_QuickBoostDurationRemaining = -1f;

	private string m_BoostID = string.Empty;

	public string teststring = "lll";

	public static QuickBoostSlot gRequestingQuickBoostSlot = null;

	public void CancelBoost()
	{
		if (m_HasQuickBoost == false)
		{
			return;
		}

		m_HasQuickBoost = false;
		m_ReceiveMoneyOverTime = false;
		m_BoostID = string.Empty;
		m_QuickBoostDuration = -1f;
		m_QuickBoostDurationRemaining = -1f;
	}

	public void ActivateBoost(string boostID)
	{
		// A second activation is ignored while one runs, so the first boost's countdown is kept.
		if (m_HasQuickBoost == true)
		{
			return;
		}

		QuickBoost boost = Database.Instance.GetQuickBoostByID(boostID);

		if (boost != null)
		{
			int boostDurationInMin = Database.Instance.GetBoostDurationInMin();

			// Minutes become seconds, e.g. 5 minutes gives 300.
			m_QuickBoostDuration = boostDurationInMin * 60;
			m_QuickBoostDurationRemaining = m_QuickBoostDuration;

			Gameplay.Instance.QuickBoostActivated( boost );

			if (boost.m_RewardType == BoostBase.RewardType.InstantMoney)
			{
				m_ReceiveMoneyOverTime = true;
				// The total is the per-minute value times the minutes, e.g. 200 for 5 minutes
				// gives 1000; the uint cast drops any fraction.
				m_AmountOfMoneyRemaining = (uint)(Gameplay.Instance.GetBagOfGoldBoostValue() * boostDurationInMin);
			}

			m_HasQuickBoost = true;
			m_BoostID = boostID;
			Gameplay.Instance.ActivatedBoost();
		}
		else
		{
			Gameplay.Instance.BoostAdFailed("Boost Not Found '" + boostID + "'");
		}
	}

	/// <summary>
	/// Seconds until the next payout; the starting value of -1 makes the first update with money
	/// pending pay at once.
	/// </summary>
	private float		m_MoneyTicker = -1f;

	public void UpdateQuickBoost(float deltaTime, int slotIndex)
	{
		if (m_HasQuickBoost == false)
		{
			return;
		}

		if (m_ReceiveMoneyOverTime == true)
		{
			if (m_AmountOfMoneyRemaining <= 0)
			{
				m_ReceiveMoneyOverTime = false;
			}
			else
			{
				m_MoneyTicker -= deltaTime;
				if (m_MoneyTicker <= 0)
				{
					if (m_QuickBoostDurationRemaining > 0)
					{
						// The remaining money is divided by the remaining seconds so that each
						// tick of about a second gets an even share, e.g. 1000 over 300 seconds
						// gives 3.
						uint iAmountToGain = (uint) (m_AmountOfMoneyRemaining / m_QuickBoostDurationRemaining);

						// With under a second left the share can reach the whole remainder, so it
						// is capped and the remainder cleared.
						if (iAmountToGain >= m_AmountOfMoneyRemaining)
						{
							iAmountToGain = m_AmountOfMoneyRemaining;
							m_AmountOfMoneyRemaining = 0;
						}
						else
						{
							m_AmountOfMoneyRemaining -= iAmountToGain;
						}

						Gameplay.Instance.ReceiveInvestment(iAmountToGain);
						// Adding rather than assigning carries a frame's overshoot into the next
						// interval.
						m_MoneyTicker += 0.98f;
					}
				}
			}
		}

		// The boost ends only once the countdown goes below zero, not when it reaches zero.
		m_QuickBoostDurationRemaining -= deltaTime;

		if (m_QuickBoostDurationRemaining < 0)
		{
			EndBoostEffect();
		}
	}

	private void EndBoostEffect()
	{
		// Shares truncated by the division leave money unpaid; it is all paid here.
		if ((m_ReceiveMoneyOverTime == true) && (m_AmountOfMoneyRemaining > 0))
		{
			// Give player the remaining ammount of money
			Gameplay.Instance.ReceiveInvestment(m_AmountOfMoneyRemaining);
			m_AmountOfMoneyRemaining = 0;
		}

		// Load paths call this on empty slots too, so the announcement needs an active boost and
		// no catch-up in progress.
		if (Gameplay.Instance.IsCatchingUp() == false)
		{
			if (m_HasQuickBoost == true)
			{
				UAP_AccessibilityManager.Say(Localization.Get("Accessibility_BoostRunOut"), true, true, UAP_AudioQueue.EInterrupt.Elements);
			}
		}

		m_HasQuickBoost = false;
		m_ReceiveMoneyOverTime = false;

		m_BoostID = string.Empty;
		m_QuickBoostDuration = -1f;
		m_QuickBoostDurationRemaining = -1f;
	}

	public void SaveBoostSlot(ref SaveGame saveGame)
	{
		saveGame.boostData.m_BoostSlots.Add(new SaveGame.BoostSlotData(m_HasQuickBoost, m_BoostID, m_QuickBoostDuration, m_QuickBoostDurationRemaining, m_ReceiveMoneyOverTime, m_AmountOfMoneyRemaining));
	}

	public void LoadBoostSlot(SaveGame.BoostSlotData data)
	{
		m_HasQuickBoost = data.b;
		m_BoostID = data.id;
		m_QuickBoostDuration = data.d;
		m_QuickBoostDurationRemaining = data.rd;

		m_ReceiveMoneyOverTime = data.m;
		m_AmountOfMoneyRemaining = data.rm;

		if (m_HasQuickBoost || m_AmountOfMoneyRemaining > 0)
		{
			// Remaining money is paid out here only if the saved money-over-time flag was set.
			if (data.id.Length == 0 || !data.b || Database.Instance.GetQuickBoostByID(m_BoostID) == null)
			{
				EndBoostEffect();
			}
		}
	}

	public void LoadBoostSlot_Legacy(int i)
	{
		// Keys come from the slot index, e.g. slot 2 reads "Consultant_Slot_2" plus suffixes.
		string key = "Consultant_Slot_" + i.ToString("0");
		string id = LoadAndSave.LoadValue(key, string.Empty);

		if (id.Length == 0)
		{
			EndBoostEffect();
		}
		else
		{
			// The other values are read only when the stored ID is known.
			m_HasQuickBoost = (Database.Instance.GetQuickBoostByID(id) != null);

			if (m_HasQuickBoost == true)
			{
				m_BoostID 							= id;
				m_QuickBoostDuration				= LoadAndSave.LoadValue(key + "_Duration", -1f);
				m_QuickBoostDurationRemaining		= LoadAndSave.LoadValue(key + "_Remaining",-1f);
				m_ReceiveMoneyOverTime				= (LoadAndSave.LoadValue(key + "_ReceiveMoneyOverTime", 0) == 1);
				m_AmountOfMoneyRemaining			= (uint)LoadAndSave.LoadValue(key + "_AmountOfMoneyRemaining", 0);
			}
			else
			{
				Debug.LogWarning("Could not find consultant with ID " + id);
				EndBoostEffect();
			}
		}

	}

	void OnEnable()
	{
		teststring = "TEMPORARY_BOOST_ID";
	}

	public QuickBoost GetQuickBoost()
	{
		if (m_HasQuickBoost == false)
		{
			return null;
		}
		return Database.Instance.GetQuickBoostByID(m_BoostID);
	}

	/// <summary>
	/// This is -1 when no boost is running.
	/// </summary>
	public float GetRemainingDurationInSeconds()
	{
		return m_QuickBoostDurationRemaining;
	}

	public float GetBoostDurationInSeconds()
	{
		return m_QuickBoostDuration;
	}
}
