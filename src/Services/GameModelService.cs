/*
 * Builds runtime defender, weapon and spell models from two sources: the player's saved records in
 * PlayerModel and the balance data held by BalanceService. Each getter finds the first saved
 * record that matches an id or kind. It then asks BalanceService for the model at that record's
 * kind and upgrade level. PlayerModel must be assigned before any getter runs. When no record
 * matches, the getter logs and returns null, so callers must handle null.
 */
using System;
using System.Linq;
using Assets.Scripts.Models;
using UnityEngine;

namespace Assets.Scripts.Services
{
  public class GameModelService
  {
    public PlayerModel PlayerModel { get; set; }
    public HealingParameters HealingParameters;
    public ShopContent ShopContent { get; set; }
    public ResourcesShopContent ResourcesShopContent { get; set; }
    private BalanceService _balanceService;

    public GameModelService(BalanceService balanceService)
    {
      _balanceService = balanceService;
    }


    #region Defenders

    /// <summary>
    /// Defenders are looked up by instance id rather than kind. After the balance model for the
    /// kind and level is built, ApplyToModel copies the saved instance's own state onto it.
    /// </summary>
    public DefenderModel GetDefender(string id)
    {
      DefenderPersistentModel defenderPersistentModel = PlayerModel.Defenders.FirstOrDefault(d => d.Id == id);

      if (defenderPersistentModel != null)
      {
        DefenderModel model = _balanceService.GetDefenderModel(defenderPersistentModel.Kind, defenderPersistentModel.UpgradeLevel);
                defenderPersistentModel.ApplyToModel(model);
        return model;
      }
      else
      {
        // An id equal to the string form of Guid.Empty still returns null, but no warning is
        // logged.
        if (id != Guid.Empty.ToString())
        {
          Debug.Log("Warning: Trying to get defender with unexisting id = " + id);
        }

        return null;
      }
    }

    #endregion

    #region Weapons

    public WeaponModel GetWeapon(string kind)
    {
      WeaponPersistentModel persistentWeaponModel = PlayerModel.Weapons.FirstOrDefault(w => w.Kind == kind);

      if (persistentWeaponModel == null)
      {
        Debug.LogError("Trying to get weapon with unexisting kind = " + kind);
        return null;
      }

      return _balanceService.GetWeaponModel(kind, persistentWeaponModel.UpgradeLevel);
    }

    #endregion

    #region Spells

    public SpellModel GetSpell(string kind)
    {
      SpellPersistentModel persistentSpellModel = PlayerModel.Spells.FirstOrDefault(w => w.Kind == kind);

      if (persistentSpellModel == null)
      {
        Debug.LogError("Trying to get spell with unexisting kind = " + kind);
        return null;
      }

      return _balanceService.GetSpellModel(kind, persistentSpellModel.UpgradeLevel);
    }

    #endregion

    
  }

  [Serializable]
  public class HealingParameters
  {
    public int Regeneration;
    public int ScrollHeal;
    public float WoundedAutoHeal;
    public float InstantHeal;
  }
}
