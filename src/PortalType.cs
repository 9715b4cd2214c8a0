namespace ValheimPortals
{
    // Stored on the portal's ZDO as an int 0..4 (vp_type).
    public enum PortalType
    {
        Pessoal = 0,
        Publico = 1,
        Guilda = 2,
        Grupo = 3,
        Alianca = 4
    }
}
