/*
 * Holds only private string constants, none of them referenced within this class, and adds no
 * behaviour to ActiveComponent.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace App.Controllers
{
    public class AchievementsController : ActiveComponent
    {
        private const string VISION = "vision";
        private const string TRACK = "track";
        private const string TUTORIAL = "tutorial";
        private const string LEVEL1 = "level1";
        private const string LEVEL2 = "level2";
        private const string LEVEL3 = "level3";
        private const string LEVEL3_2 = "level3_2";

    }
}
