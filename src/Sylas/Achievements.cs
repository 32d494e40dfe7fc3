/*
 * Creates the mastery unlockable and ties an achievement to it. NewUnlockable registers the
 * language tokens for the name and description, then builds an UnlockableDef and adds it to the
 * game content. The def's how-to text and unlocked text both format those two tokens. The
 * RegisterAchievement attribute on MasteryUnlockable finds the def through the cachedName that
 * NewUnlockable builds, so the two id strings must stay in step.
 */
using System;
using System.Text;
using UnityEngine;
using RoR2.Achievements;
using R2API;
using RoR2;

namespace Sylas
{
    public static class Achievements
    {
        internal static UnlockableDef masteryUnlock;
        public static void RegisterUnlockables()
        {
            // This must run after Assets.PopulateAssets, because Assets.Load reads
            // MainAssetBundle. The title comes out as "INSURGENT: Mastery".
            masteryUnlock = NewUnlockable<MasteryUnlockable>("MASTERY", Assets.Load<Sprite>("mastery"), "Insurgent".ToUpper() + ": Mastery", "As Insurgent, beat the game or obliterate on Monsoon.");
        }
        static UnlockableDef NewUnlockable<T>(string AchievementIdentifier, Sprite Icon, string Title, string Description) where T : BaseAchievement
        {
            // Every token starts with this prefix. For example, the identifier "MASTERY" gives
            // ACHIEVEMENT_SYLAS__MASTERY_NAME, ACHIEVEMENT_SYLAS__MASTERY_DESCRIPTION and
            // ACHIEVEMENT_SYLAS__MASTERY_UNLOCKABLE_ID.
            const string prepend = "ACHIEVEMENT_SYLAS__";
            UnlockableDef unlock = ScriptableObject.CreateInstance<UnlockableDef>();
            string langName = prepend + AchievementIdentifier + "_NAME";
            string langDesc = prepend + AchievementIdentifier + "_DESCRIPTION";

            LanguageAPI.Add(langName, Title);
            LanguageAPI.Add(langDesc, Description);

            // The lambda looks up the tokens each time it is called, not when the def is built, so
            // the text follows the language active at that moment.
            Func<string> getHowTo = () => Language.GetStringFormatted("UNLOCKED_FORMAT",
                    new object[]
                    {
                        Language.GetString(langName),
                        Language.GetString(langDesc)
                    });
            unlock.cachedName = prepend + AchievementIdentifier + "_UNLOCKABLE_ID";
            unlock.getHowToUnlockString = getHowTo;
            unlock.getUnlockedString = getHowTo;
            unlock.achievementIcon = Icon;
            unlock.sortScore = 200;
            unlock.hidden = false;

            ContentAddition.AddUnlockableDef(unlock);
            return unlock;
        }


        /// <summary>
        /// The second argument must equal the cachedName that NewUnlockable builds for "MASTERY",
        /// or the achievement is not linked to this unlockable.
        /// </summary>
        [RegisterAchievement("SYLAS__MASTERY", "ACHIEVEMENT_SYLAS__MASTERY_UNLOCKABLE_ID", null, 10, null)]
        public class MasteryUnlockable : BasePerSurvivorClearGameMonsoonAchievement
        {
            public override BodyIndex LookUpRequiredBodyIndex()
            {
                return BodyCatalog.FindBodyIndex("InsurgentBody");
            }
        }
    }
}
