/*
 * Internal contract for objects that carry a readable and writable CheckHash string.
 */
using alroVel;
using System;


namespace alroVel.IO
{
    interface dravivioISaveCheck
    {
        String CheckHash { get; set; }
    }
}
