/*
 * Drives one production unit of a location, either manual (each cycle started by the player) or a
 * machine (restarting on its own while its wake time lasts). OnPerformAction starts a cycle: it
 * reads duration and output count from Database, checks and consumes ingredients, and arms the
 * action timer. UpdateProduction counts that timer down each frame, adds the output to the
 * Location, fires m_ProductionFinished and, for machines, restarts and replays time that overshot
 * the cycle. The speed-up, wake-up and error queries read the same timer and per-frame producing
 * flag. Save/Load persist the timers; SaveFromCloudString turns a cloud string into the legacy
 * key-value entries that Load_Legacy reads.
 */
using UnityEngine;

//Handles production of Items for a given separate worker or machine
public class Building : MonoBehaviour
{
    //Delegate to call Quest progress
    public delegate void BuildingProductionFinished(Database.Products product, int productCount, int index);
    /// <summary>
    /// Called with product, count and m_Index when a cycle completes, but only from updates that
    /// also charge automation time.
    /// </summary>
    public BuildingProductionFinished m_ProductionFinished = null;

    public enum EProductionError
    {
        /// <summary>
        /// GetProductionError checks these in a fixed order; None means production can proceed.
        /// </summary>
        None,
        MissingIngredients,
        AutomationTimedOut,
        StorageFull,
        NoProductSet
    }

    //Common variables
    public float m_ProgressValue = 0.0f;
    /// <summary>
    /// For manual units this is true only when idle with a product set; UpdateProduction and Load
    /// also set it directly.
    /// </summary>
    public bool m_Interactable = true;

    private Database.LocationTypes m_DepartmentType;
    private Database.Products m_Product;
    /// <summary>
    /// Positive while a cycle runs; zero or negative means idle, with -1 as the initial and reset
    /// value.
    /// </summary>
    private float m_ActionTimer = -1.0f;
    private float m_ActionDuration;
    private int m_ProductCount;
    /// <summary>
    /// Time by which a machine's timer passed zero. It is subtracted from the next cycle's duration
    /// or replayed, so fast time steps don't lose output.
    /// </summary>
    private float m_CarryOvertime = 0;

    /// <summary>
    /// Machines only run while this is positive; UpdateProduction lowers it by the elapsed time.
    /// </summary>
    private float m_RemainingWakeTime = -1.0f; //Only needed for machines
    private bool m_NeedsRecipe;
    private float m_SpeedUpDelayTimer = -1.0f;
    /// <summary>
    /// Minimum gap in seconds between two accepted speed-ups; UpdateProduction counts
    /// m_SpeedUpDelayTimer down to enforce it.
    /// </summary>
    private float m_SpeedUpDelay = 0.05f;
    /// <summary>
    /// Reset at the start of each UpdateProduction call and set when the timer advanced. Speed-ups
    /// and error checks read the value from the last update.
    /// </summary>
    private bool m_IsProducingThisFrame;
    private bool m_Manual = true; //Is this a working person or a working machine?
    public int m_Index = -1;

    public void MakeMachine()
    {
        m_Manual = false;
        m_Interactable = true;
        // A fresh machine gets the full automation duration and starts a cycle at once if nothing
        // is running.
        m_RemainingWakeTime = Database.Instance.GetAutomationDurationInSecs();
        UpdateProductionState();
        if (m_ActionTimer <= 0.0f)
            OnPerformAction();
    }

    public void Init(Database.LocationTypes department, int index)
    {
        m_DepartmentType = department;
        m_NeedsRecipe = Database.Instance.DepartmentRequiresRecipes(department);
        m_Product = Database.Products.None;
        m_Index = index;
        UpdateProductionState();
    }

    void OnEnable()
    {
        UpdateProductionState();
    }

    public void UpdateProductionState()
    {
        if (m_Manual)
        {
            // Machines are left untouched here; their interactable flag is set elsewhere.
            m_Interactable = (m_ActionTimer < 0.0f) && (m_Product != Database.Products.None);
        }
    }

    public bool OnPerformAction()
    {
        if(m_Product == Database.Products.None)
        {
            return false;
        }

        // A press on a busy manual unit shortens the running cycle and reports success without
        // starting a new one.
        if (m_Interactable == false && m_Manual != false)
        {
            //Do speedup if timer is running
            SpeedUpProduction();
            return true;
        }

        //Do work
        m_ProgressValue = 0.0f;
        m_ActionDuration = Database.Instance.GetProductionTime(m_Product);

        //Check if we are a machine and extend our action based on carryOverTime
        if (!m_Manual && m_CarryOvertime > 0)
        {
            float oldActionDuration = m_ActionDuration;
            // Example: a 10 s cycle with 3 s of carry-over runs for 7 s. With 12 s of carry-over
            // the duration becomes -2, so 2 s stay as carry-over and the duration is later
            // clamped.
            m_ActionDuration -= m_CarryOvertime;
            float oldCarryOvertime = m_CarryOvertime;
            m_CarryOvertime = 0; //Reset so that after we finish this production UpdateProduction_Internal
                                 //will set m_CarryOvertime to the leftover carryOverTime

            if (m_ActionDuration < 0.0f)
            {
                m_CarryOvertime = -m_ActionDuration; //That should be impossible. In this case we skipped a lot of frames
                Debug.LogWarning("Carry over time was larger than action duration - this is practically impossible. carryOverTime was "
                    + oldCarryOvertime.ToString("0.00") + " and actionduration was "
                    + oldActionDuration.ToString("0.00") + " increased m_CarryOvertime to "
                    + m_CarryOvertime.ToString("0.00"));
            }
        }

        // Set before the ingredient check, so a failed start still updates the stored count.
        m_ProductCount = Database.Instance.GetProductionCount(m_Product);

        if (!HasIngredients()) // Make sure we have enough resources
        {
            // A machine that can't restart drops its overshoot, so it is not replayed later.
            m_CarryOvertime = 0; //Remove extended carryOverTime
            return false;
        }

        if (m_Manual)
        {
            m_Interactable = false;
        }
        if (m_NeedsRecipe)
        {
            // Ingredients and counts are read as parallel lists, and each count is subtracted from
            // storage as soon as the cycle starts.
            var ingredientCounts = Database.Instance.GetIngredientsCountForProduct(m_Product);

            if (ingredientCounts != null)
            {
                var ingredients = Database.Instance.GetIngredientsForProduct(m_Product);
                for (int i = 0; i < ingredients.Count; ++i)
                {
                    Gameplay.Instance.AddProduct(ingredients[i], -ingredientCounts[i]);
                }
            }
        }

        // Keeps the timer positive so that the next update completes the cycle, and keeps the
        // progress division away from zero.
        if (m_ActionDuration <= 0)
            m_ActionDuration = 0.0001f;

        m_ActionTimer = m_ActionDuration;

        return true;
    }

    public bool HasIngredients()
    {
        return Gameplay.Instance.HasIngredientsForProductInStorage(m_Product);
    }

    private bool SpeedUpProduction()
    {
        // Accepted only if the delay has elapsed, the last update advanced the timer, and a cycle
        // is running.
        if (m_SpeedUpDelayTimer < 0.0f && IsActivelyProducing() && m_ActionTimer > 0)
        {
            m_SpeedUpDelayTimer = m_SpeedUpDelay;

            // Skips 10% of the cycle, clamped to 0.2-5 s: a 30 s cycle skips 3 s, a 1 s cycle
            // skips 0.2 s, and a 100 s cycle skips 5 s.
            float skipTime = 0.1f * m_ActionDuration; //This value will get larger with more powerful items later on
            if (skipTime < 0.2f)
                skipTime = 0.2f;
            if (skipTime > 5.0f)
                skipTime = 5.0f;
            m_ActionTimer -= skipTime;

            if (m_ActionTimer < 0.0f)
            {
                // A small positive value instead of a negative timer. UpdateProduction adds output
                // only while the timer is positive, so the next update still finishes the cycle.
                m_ActionTimer = Time.unscaledDeltaTime * 0.5f;
            }
        }
        return IsActivelyProducing();
    }

    public void UpdateProduction(float deltaTime, Location department, bool updateAutomationTime = true, int recursionCounter = 0)
    {
        m_IsProducingThisFrame = false;
        if (m_SpeedUpDelayTimer > 0.0f)
            m_SpeedUpDelayTimer -= deltaTime;
        // A machine whose wake time has run out still finishes its current cycle, then stays idle.
        if (m_Manual == false && m_RemainingWakeTime <= 0.0f && m_ActionTimer <= 0.0f)
        {
            return;
        }

        if (m_Product == Database.Products.None)
        {
            m_CarryOvertime = 0;
            m_ActionTimer = -1;
            m_ProgressValue = 0;
            return; //No product set, so there is nothing to do
        }

        //Produce something
        if (m_ActionTimer > 0.0f)
        {
            m_IsProducingThisFrame = true;

            // With storage full, the timer still runs down but never crosses zero: at 0.01 s left
            // and a 0.016 s step it stalls until there is room.
            if (Gameplay.Instance.IsStorageFull() == false || m_ActionTimer > deltaTime)
            { //If the production time is longer than the deltaTime we still want to reduce our action time
                m_ActionTimer -= deltaTime;
            }
            else
            {
                m_IsProducingThisFrame = false;
            }

            if (m_ActionTimer < 0.0f)
            {
                if (m_Manual == false)
                {
                    // The overshoot of this step is saved for the next cycle.
                    m_CarryOvertime += -m_ActionTimer;
                }

                department.AddProduct(m_Product, m_ProductCount);

                // Replayed carry-over steps pass false, so cycles finished during a replay don't
                // fire the callback.
                if (m_ProductionFinished != null && updateAutomationTime == true)
                {
                    m_ProductionFinished(m_Product, m_ProductCount, m_Index);
                }

                //Reset progress value. Needed to make Action bar behave well
                m_ProgressValue = 0;

                if (m_Manual)
                {
                    m_Interactable = true;
                    m_IsProducingThisFrame = false;
                }
            }
            else
            {
                // Progress runs from 0 at cycle start to 1 at completion, e.g. 3 s left of 12
                // gives 0.75.
                m_ProgressValue = 1.0f - (m_ActionTimer / m_ActionDuration);
            }
        }

        //Update Remaining Time
        if (updateAutomationTime && m_RemainingWakeTime > 0.0f)
            m_RemainingWakeTime -= deltaTime;

        //Restart Action
        if (m_ActionTimer <= 0 && m_Manual == false && m_RemainingWakeTime > 0 &&
            m_Product != Database.Products.None)
            OnPerformAction();

        // If time is still left over after the restart (for example it exceeded the new cycle), it
        // is replayed as an extra step with automation time frozen. Nesting is capped at 25
        // levels, after which the remainder is dropped.
        if (!m_Manual && m_CarryOvertime > 0)
        {
            if (recursionCounter < 25)
            {
                UpdateProduction(m_CarryOvertime, department, false, recursionCounter + 1);
            }
            else
            {
                m_CarryOvertime = 0;
            }
        }
    }

    /// <summary>
    /// Reads the building's entry from the front of the cloud string and removes the consumed
    /// characters through ref, so the caller can parse the next building. It writes legacy keys in
    /// the form location_index(three digits)_name, e.g. index 7 gives "_007_". It returns 0 for
    /// manual and 1 for a machine.
    /// </summary>
    public static int SaveFromCloudString(Database.LocationTypes location, int index, ref string buildingData)
    {

        if (Gameplay.m_Debug_CloudSave)
        {
            Debug.Log("[Cloud Save] Cloud Save String for building: " + buildingData);
        }

        string savePrefix = location.ToString() + "_" + index.ToString("000") + "_";

        // A leading 'm' marks a manual unit and is removed. Without it, the first character is
        // read directly as the product ID.
        bool manual = buildingData[0] == 'm';

        if (manual)
        {
            Gameplay.RemoveSubstring(0, 1, ref buildingData);
        }

        LoadAndSave.SaveValue(savePrefix + "IsManual", manual == true ? 1 : 0);

        // Exactly one character encodes the product.
        string productID = Gameplay.RemoveSubstring(0, 1, ref buildingData);
        Database.Products product = Gameplay.GetProductFromCloudSaveID(productID[0]);
        LoadAndSave.SaveValue(savePrefix + "Product", product.ToString());


        if (Gameplay.m_Debug_CloudSave)
        {
            Debug.Log("[Cloud Save] Saving manual " + manual
                + " and product " + product.ToString() + " (" + productID + ") for slot "
                + index + " remaining string: " + buildingData);
        }
        return manual == true ? 0 : 1;
    }

    public void Save(SaveGame.LocationData locationData, int index)
    {
        // Writes into the existing entry at this index, so the save data must already have an
        // entry for each building.
        SaveGame.BuildingData saveBuildingData = locationData.buildingData[index];
        saveBuildingData.m = SaveGame.ConvertBoolSave(m_Manual);
        saveBuildingData.at = SaveGame.ConvertFloatSave(m_ActionTimer);
        saveBuildingData.ad = SaveGame.ConvertFloatSave(m_ActionDuration);
        saveBuildingData.pc = m_ProductCount;
        saveBuildingData.co = SaveGame.ConvertFloatSave(m_CarryOvertime);
        saveBuildingData.rwt = SaveGame.ConvertFloatSave(m_RemainingWakeTime);
        saveBuildingData.p = (int)m_Product;
    }

    public void Load(SaveGame.LocationData locationData, int index)
    {
        SaveGame.BuildingData saveBuildingData = locationData.buildingData[index];

        m_Manual = SaveGame.ConvertBoolLoad(saveBuildingData.m);
        m_ActionTimer = SaveGame.ConvertFloatLoad(saveBuildingData.at);
        m_ActionDuration = SaveGame.ConvertFloatLoad(saveBuildingData.ad);
        m_ProductCount = saveBuildingData.pc;
        m_CarryOvertime = SaveGame.ConvertFloatLoad(saveBuildingData.co);
        m_RemainingWakeTime = SaveGame.ConvertFloatLoad(saveBuildingData.rwt);
        m_Product = (Database.Products)saveBuildingData.p;

        // Carry-over from a save is capped at 5 s, which also limits how much time gets replayed
        // after loading.
        if (m_CarryOvertime > 5.0f)
        {
            Debug.LogWarning("Limiting carry over time to a sensible value. " + m_CarryOvertime.ToString("0.00"));
            m_CarryOvertime = 5.0f;
        }

        m_Interactable = true;
        if (m_Manual == false)
        {
            // A machine keeps this computed progress only when its timer isn't running; the branch
            // below resets it to 0 otherwise.
            m_ProgressValue = 1.0f - (m_ActionTimer / m_ActionDuration);
        }

        if (m_ActionTimer > 0.0f)
        {
            if (m_Manual)
            {
                // A manual unit loaded mid-cycle can't be pressed again until the cycle finishes.
                m_Interactable = false;
            }

            m_ProgressValue = 0;
        }

        if(m_Product == Database.Products.None)
        {
            m_Interactable = false;
        }
    }

    /// <summary>
    /// Legacy load function for older savegames
    /// </summary>
    public void Load_Legacy(int index)
    {
        // Uses the department set by Init, so Init must run first; the key format matches
        // SaveFromCloudString.
        string savePrefix = m_DepartmentType.ToString() + "_" + index.ToString("000") + "_";
        m_Manual = LoadAndSave.LoadValue(savePrefix + "IsManual", 1) == 1;
        m_ActionTimer = LoadAndSave.LoadValue(savePrefix + "ActionTimer", -1.0f);
        m_ActionDuration = LoadAndSave.LoadValue(savePrefix + "ActionDuration", 0.0f);
        m_ProductCount = LoadAndSave.LoadValue(savePrefix + "ProductCount", 0);
        m_CarryOvertime = LoadAndSave.LoadValue(savePrefix + "CarryOvertime", 0.0f);

        if (m_CarryOvertime > 5.0f)
        {
            m_CarryOvertime = 5.0f;
        }

        m_Interactable = true;
        if (m_Manual == false)
        {
            m_ProgressValue = 1.0f - (m_ActionTimer / m_ActionDuration);
            // Wake time is read only for machines; manual units keep their current value.
            m_RemainingWakeTime = LoadAndSave.LoadValue(savePrefix + "RemainingWakeTime", -1.0f);
        }

        if (m_ActionTimer > 0.0f)
        {
            if (m_Manual)
            {
                m_Interactable = false;
            }

            m_ProgressValue = 0;
        }

        if (m_NeedsRecipe)
        {
            string selectedProduct = LoadAndSave.LoadValue(savePrefix + "Product", "");
            // Maps older stored product names onto the names that Enum.Parse expects now.
            if (selectedProduct == "Wood")
                selectedProduct = "Logs";
            if (selectedProduct == "Wheat")
                selectedProduct = "Grain";
            if (selectedProduct.Length > 0)
                m_Product = (Database.Products)System.Enum.Parse(typeof(Database.Products), selectedProduct, true);
        }

        if(m_Product == Database.Products.None)
        {
            m_Interactable = false;
        }
    }

    public bool IsManual()
    {
        return m_Manual;
    }

    public bool OnManual_ButtonPressed()
    {
        if (m_Manual)
        {
            // A manual press starts or speeds up a cycle, and a TipsManagement notice goes out
            // only on success.
            bool production = OnPerformAction();
            if (production)
            {
                TipsManagement.Instance.ManualWorkDone(m_DepartmentType);
            }
            return production;
        }
        else
        {
            // For a machine, the same button refills its wake time.
            return OnWorkerWakeUp_ButtonPressed(true, true);
        }
    }

    public bool OnWorkerWakeUp_ButtonPressed(bool allowSpeedUpProduction = true, bool announceRestart = true)
    {
        // Pending overshoot is discarded on every wake-up.
        m_CarryOvertime = 0;
        // The accessibility announcement is made only when the machine had fully run out.
        if (m_RemainingWakeTime <= 0)
            if (announceRestart == true)
                UAP_AccessibilityManager.Say(Localization.Get("Accessibility_AutomationRestarted"), true, true, UAP_AudioQueue.EInterrupt.Elements);
        m_RemainingWakeTime = Database.Instance.GetAutomationDurationInSecs();

        if (allowSpeedUpProduction)
        {
            SpeedUpProduction();
        }

        // Reports whether production can go on, not whether the speed-up was accepted.
        return GetProductionError() == EProductionError.None;
    }

    //Select a new product and reset timer and progress value
    public void SelectProduct(Database.Products product)
    {
        if (m_Product == product) //Do nothing if selected product is the same
            return;

        m_Product = product;
        UpdateProductionState();
        // Zero, not -1, so UpdateProduction treats the unit as idle and a machine with wake time
        // left restarts with the new product. Ingredients already used by a running cycle are not
        // given back.
        m_ActionTimer = 0;
        m_ProgressValue = 0; //Reset progress value

        if (m_Manual)
        {
            m_Interactable = true;
        }
    }

    public Database.Products GetProduct()
    {
        return m_Product;
    }

    public float GetRemainingWakeTime()
    {
        // Negative remaining time is reported as zero.
        return m_RemainingWakeTime > 0 ? m_RemainingWakeTime : 0.0f;
    }

    public string GetRemainingWakeTimeAsString()
    {
        float remainingWake = GetRemainingWakeTime();
        return Gameplay.FormatTimeString(remainingWake, false);
    }

    public string GetRemainingActionTimeAsString()
    {
        float remainingAction = m_ActionTimer > 0 ? m_ActionTimer : 0.0f;
        return Gameplay.FormatTimeString(remainingAction, false);
    }

    public bool IsActivelyProducing()
    {
        return m_IsProducingThisFrame;
    }

    public float GetNetProductionRatio()
    {
        if (m_Product == Database.Products.None)
        {
            return 0f;
        }

        float duration = Database.Instance.GetProductionTime(m_Product);

        int currentIngredientCosts = 0;
        var ingredientCounts = Database.Instance.GetIngredientsCountForProduct(m_Product);
        if (ingredientCounts == null)
        {
            return 0;
        }

        for (int i = 0; i < ingredientCounts.Count; ++i)
        {
            currentIngredientCosts += ingredientCounts[i];
        }

        int neededProductCount = Database.Instance.GetProductionCount(m_Product);

        // Net output per second: 3 outputs from 2 ingredients in a 5 s cycle gives (3 - 2) / 5 =
        // 0.2. Products without an ingredient list return 0.
        return (neededProductCount - currentIngredientCosts) / duration;
    }

    public EProductionError GetProductionError()
    {
        if (m_Product == Database.Products.None)
        {
            return EProductionError.NoProductSet;
        }

        // Manual units only report missing ingredients; a full storage doesn't count as an error
        // for them.
        if (IsManual())
        {
            if (HasIngredients() == false)
            {
                return EProductionError.MissingIngredients;
            }

            return EProductionError.None;
        }
        else
        {
                if (GetRemainingWakeTime() <= 0)
            {
                return EProductionError.AutomationTimedOut;
            }

            // Ingredient and storage problems are reported only when the last update didn't
            // advance the timer, so a running machine reports None.
            if (IsActivelyProducing() == false)
            {
                if (HasIngredients() == false)
                {
                    return EProductionError.MissingIngredients;
                }

                if (Gameplay.Instance.IsStorageFull() == true)
                {
                    return EProductionError.StorageFull;
                }
            }

            return EProductionError.None;
        }
    }
}
