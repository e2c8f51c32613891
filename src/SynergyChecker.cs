namespace HunterPirateMod
{
    public static class SynergyChecker
    {
        /// <summary>True when one of the player's active synergies has that name key.</summary>
        public static bool PlayerHasActiveSynergy(PlayerController player, string synergyNameToCheck)
        {
            foreach (int index in player.ActiveExtraSynergies)
            {
                if (GameManager.Instance.SynergyManager.synergies[index].NameKey == synergyNameToCheck)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
