/*
 * Holds the public fields of one record; magasság starts at 54 unless set.
 */
using System;

namespace EmailChecker.Models
{
    public class Reklám
    {
        public string id;
        public string kép;
        public string útvonal;
        public DateTime dátum;
        public int magasság = 54;
    }
}
