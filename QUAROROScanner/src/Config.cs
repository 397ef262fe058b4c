/*
 * Reads FraudLedTemperatureDelta once, from the configuration file of the assembly that holds this
 * class, and exposes it read-only as a float.
 */
using System;
using System.Configuration;
using System.Reflection;

namespace QUARORO.Scanner
{
    internal class Config
    {
        #region Constructors
        internal Config()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            // A missing key gives a null setting, so .Value throws; Convert.ToSingle parses with
            // the current culture, so "0.5" can fail where commas separate decimals.
            _fraudLedTemperatureDelta = Convert.ToSingle(config.AppSettings.Settings["FraudLedTemperatureDelta"].Value);
        }
        #endregion

        #region Private Variables
        private float _fraudLedTemperatureDelta = 0;
        #endregion

        #region Private Properties
        #endregion

        #region Public Properties
        internal float FraudLedTemperatureDelta
        {
            get { return _fraudLedTemperatureDelta; }
        }
        #endregion

        #region Public Methods
        #endregion

        #region Private Worker Methods
        #endregion
    }
}
