/*
 * Example host: does the mod loader's part. It puts the plug-ins present into Chainloader.PluginInfos,
 * creates a GameObject and adds ScrapDisplayPlugin, so Unity's Awake runs; then it prints what LCKP
 * answers for the names the plug-in registered.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using IXRARO;
using LCKP;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        PluginInfo info = new PluginInfo();
        Chainloader.PluginInfos["dravatia.ixraro"] = info;
        info.Instance = new GameObject("BepInEx_Manager").AddComponent<ScrapDisplayPlugin>();

        foreach (string name in new[] { "Polaroid", "Defibrillator", "Unknown gadget" })
            Console.WriteLine(name + " -> " + LocalizationApi.TranslatedName(new Item { itemName = name }));
        Console.WriteLine("Fountain (scan) -> " + LocalizationApi.ScanName(new ScanNodeProperties { headerText = "Fountain" }));
    }
}
