/*
 * Enumerates the named game choices, with Defalut first, so it has value zero.
 */
using UnityEngine;

namespace RenleRen
{
    public enum WELLKNOWN_GAME
    {
        Defalut,
        Subnautica,
        EscapeFromTarkov
    }
}
