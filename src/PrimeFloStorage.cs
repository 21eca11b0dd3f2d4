/*
 * Bundles one meter's settings with its logged readings and a duplicate flag. Config and
 * LoggedData start as a fresh PrimeFloConfig and an empty list, though the setters accept any
 * value.
 */
using System.Collections.Generic;

namespace Valmebex.Meters.PrimeFlo
{
    public class PrimeFloStorage
    {
        bool m_blnDuplicate;
        public bool Duplicate
        {
            get { return m_blnDuplicate; }
            set { m_blnDuplicate = value; }
        }

        private PrimeFloConfig config = new PrimeFloConfig();
        public PrimeFloConfig Config
        {
            get { return config; }
            set { config = value; }
        }

        private List<double> loggedData = new List<double>();
        public List<double> LoggedData
        {
            get { return loggedData; }
            set { loggedData = value; }
        }
    }
}
