/*
 * BepInEx plug-in entry point. Awake binds the settings from the config file, stores the logger,
 * and applies every Harmony patch in this assembly under the id "valheimportals". Update then runs
 * two per-frame jobs. ServerSync wraps most of these entries so that a client reads the server's
 * values in their place.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace ValheimPortals
{
    [BepInPlugin("valheimportals", "ValheimPortals", "1.0.5")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake, so it stays null until the plug-in object has woken.
        /// </summary>
        public static ManualLogSource Log;
        /// <summary>
        /// This entry is absent from ServerSync's list, so each client keeps its own value rather
        /// than the server's.
        /// </summary>
        public static ConfigEntry<float> MapCloseDistance;
        public static ConfigEntry<float> Cooldown;
        public static ConfigEntry<float> ExitDistance;
        public static ConfigEntry<string> CostItem;
        public static ConfigEntry<int> CostAmount;
        public static ConfigEntry<bool> AllowFavorites;
        public static ConfigEntry<bool> AllowNonTeleportable;
        public static ConfigEntry<float> ProtectRadius;
        public static ConfigEntry<bool> AreaAllowOwner;
        public static ConfigEntry<bool> GuildCanDestroy;
        public static ConfigEntry<int> LegacyType;

        private void Awake()
        {
            Log = Logger;
            // Sections and keys are matched exactly as written. A file changes this value with a
            // "[Viagem]" line followed by "Recarga = 5".
            Cooldown = Config.Bind("Viagem", "Recarga", 10f, "Segundos entre duas viagens (0: sem espera).");
            ExitDistance = Config.Bind("Viagem", "DistanciaDeSaida", 2.5f, "Metros a frente do portal de destino onde o jogador aparece.");
            CostItem = Config.Bind("Viagem", "ItemDeCusto", "", "Prefab do item cobrado por viagem (vazio: gratis).");
            CostAmount = Config.Bind("Viagem", "QuantidadeDeCusto", 1, "Quantos itens cada viagem custa.");
            AllowNonTeleportable = Config.Bind("Viagem", "PermitirItensNaoTeleportaveis", false, "Viajar levando minerios e outros itens nao teleportaveis.");
            AllowFavorites = Config.Bind("Mapa", "PermitirFavoritos", true, "Favoritos no mapa e painel de favoritos.");
            MapCloseDistance = Config.Bind("Mapa", "DistanciaParaFecharMapa", 5f, "Metros andados que fecham o mapa dos portais.");
            ProtectRadius = Config.Bind("Protecao", "RaioDeProtecao", 10f, "Raio em volta de cada portal onde o terreno fica protegido (0: desligado).");
            AreaAllowOwner = Config.Bind("Protecao", "AreaPermiteDono", true, "O dono do portal pode mexer no terreno em volta.");
            GuildCanDestroy = Config.Bind("Protecao", "GuildaPodeDestruir", false, "Membros da guilda do dono tambem podem.");
            // Stored as the int of a PortalType, with Publico cast to its number as the default.
            LegacyType = Config.Bind("Geral", "TipoLegado", (int)PortalType.Publico, "Tipo dos portais sem tipo salvo (0 pessoal, 1 publico, 2 guilda, 3 grupo, 4 alianca).");
            // Patches every HarmonyPatch class in this assembly, such as ZNet_AddPeer_Patch. The
            // id matches the one the host unpatches with before it builds a new world.
            new Harmony("valheimportals").PatchAll();
            Log.LogInfo("ValheimPortals 1.0.5 carregado.");
        }

        private void Update()
        {
            // Both run every frame in this order: the timeout check comes before the map tick.
            PortalNetwork.CheckTimeout();
            PortalMap.Tick();
        }
    }
}
