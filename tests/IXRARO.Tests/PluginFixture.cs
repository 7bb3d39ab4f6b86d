/*
 * Starts the plug-in once for the whole test run, the way the loader (and examples/Host) does:
 * its entry goes into Chainloader.PluginInfos and a GameObject gets the component, so Awake runs.
 * Harmony patches last for the process, so every test shares this one start and none run in
 * parallel.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using IXRARO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXRARO.Tests
{
    public sealed class PluginFixture
    {
        public PluginFixture()
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                // CustomStoryLogs, a soft dependency of the plug-in, loads first.
                Chainloader.PluginInfos["Yorimor.CustomStoryLogs"] = new PluginInfo { Instance = new GameObject("BepInEx_Manager").AddComponent<CustomStoryLogs.CustomStoryLogs>() };
                // LCKP, which the plug-in extends, holds its shared gameplay labels before the plug-in starts.
                LCKP.LocalizationApi.VanillaGameplayLabels["Dead"] = "사망";
                LCKP.LocalizationApi.VanillaGameplayLabels["{0} casualties: -{1}%\n({2} bodies recovered)"] = "사망자 {0}명: -{1}%\n(시신 {2}구 회수)";
                LCKP.LocalizationApi.StatusText["ORBITING:"] = "궤도:";
                // Contracted and LethalCCTV: the plug-in finds their types on these plug-ins' assembly.
                Chainloader.PluginInfos["com.y4ngz.company"] = new PluginInfo { Instance = new GameObject("BepInEx_Manager").AddComponent<Y4NGZCompany.Contracts.ContractedPlugin>() };
                Chainloader.PluginInfos["com.y4ngz.company.lethalcctv"] = new PluginInfo { Instance = new GameObject("BepInEx_Manager").AddComponent<Y4NGZCompany.ShipSystems.Surveillance.LethalCctvPlugin>() };
                // The loader has loaded every mod's assembly before any plug-in starts; the plug-in finds
                // BaconRPG's among them by name.
                _ = typeof(BaconRPG.SkillMenu).Assembly;
                // GeneralImprovements is loaded, so Awake turns on its internal ship camera fix.
                Chainloader.PluginInfos["ShaosilGaming.GeneralImprovements"] = new PluginInfo();
                PluginInfo info = new PluginInfo();
                Chainloader.PluginInfos["dravatia.ixraro"] = info;
                info.Instance = Plugin = new GameObject("BepInEx_Manager").AddComponent<ScrapDisplayPlugin>();
            }
            finally { Console.SetOut(console); }
            StartLog = log.ToString();
        }

        public ScrapDisplayPlugin Plugin { get; }

        // What the plug-in logged while Awake ran.
        public string StartLog { get; }
    }

    [CollectionDefinition("Plugin")]
    public sealed class PluginCollection : ICollectionFixture<PluginFixture> { }
}
