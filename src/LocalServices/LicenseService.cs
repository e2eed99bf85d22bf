/*
 * Resolves the database for the site serving the current request, loads the product license stored
 * in that database's AppSettings row, and reports which LicenseFeature values the license enables.
 * The constructor picks a site from the master database by host name, builds a DataContext from
 * its connection string and then calls LoadLicense, so License is ready once construction
 * succeeds. SaveLicense writes a new code and replaces License. IsFeatureEnabled and
 * GetEnabledFeatures read whatever License currently holds. The static version check builds a
 * separate CryptoLicense from a code without using the database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web;
using LogicNP.CryptoLicensing;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;

namespace TabletDirector.LocalServices
{
    public class LicenseService
    {
        private ILoggerService Logger { get; set; }
        private DataContext db { get; set; }
        public CryptoLicense License { get; set; }

        private IHttpContextWrapper RequestContext { get; set; }

        private const string LicenseValidationKey = "YOUR_LICENSE_VALIDATION_KEY";

        public LicenseService(ILoggerService logger, IHttpContextWrapper requestContext)
        {
            Logger = logger;

            RequestContext = requestContext;

            var hostName = RequestContext.Request.Url.Host;

            var masterDb = new MasterDataContext();

            // With more than one site the request host must match a HostName. With only one site
            // that row is used whatever the host, so a single-site install answers on any host
            // name.
            var site = masterDb.Sites.Count(s => true) > 1 
                                    ? masterDb.Sites.FirstOrDefault(s => s.HostName == hostName) 
                                    : masterDb.Sites.FirstOrDefault();


            // When no site matches, the request ends with a 500 status and the constructor returns
            // before db and License are set.
            if (site == null)
            {
                HttpContext.Current.Response.StatusCode = 500;
                HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                HttpContext.Current.Response.SuppressContent = true;
                HttpContext.Current.ApplicationInstance.CompleteRequest();
                return;
            }

            // Standalone sites ignore the connection string stored for the site and use the
            // application's own DataContext entry from configuration.
            if(site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            db = new DataContext(site.ConnectionString);
            LoadLicense(null);
        }

        public bool LoadLicense(AppSettings settings)
        {
			// The previous license is disposed before it is replaced, so reloading does not leave
			// the old object undisposed.
			if (License != null)
			{
				License.Dispose();
				License = null;
			}

			// Without settings, the first AppSettings row supplies the code. First throws when
			// that table is empty.
			if(settings == null)
            {
                settings = db.AppSettings.First();
                
            }

            License = new CryptoLicense(settings.LicenseCode, LicenseValidationKey);

            return true;
           
        }

        public void ClearLicense(AppSettings settings)
        {
            if (settings != null)
            {
                settings = db.AppSettings.FirstOrDefault();

                settings.LicenseCode = null;
                db.SaveChanges();
            }
            LoadLicense(settings);
        }

        public bool IsLicenseCodeValid(string licenseCode)
        {
            // A separate CryptoLicense is built for the candidate code, so checking it leaves the
            // loaded License untouched.
            CryptoLicense license = new CryptoLicense( licenseCode, LicenseValidationKey );

            if(license.Status != LicenseStatus.Valid)
            {
                Logger.Debug("License not valid, status={0}",license.Status );
                return false;
            }

            var features = GetEnabledFeatures(license);

            // Only major version 3 requires the Version3 feature. Any other major version accepts
            // a valid license, so for example a 4.x assembly returns true as soon as Status is
            // Valid.
            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.Major;

            if (assemblyVersion == 3)
            {
                if (!features.Contains(LicenseFeature.Version3)) return false;
            }
            else
            {
                return true;
            }

            return true;
        }

        public static bool IsLicenseCodeValidForVersion(string licenseCode)
        {
            // This performs the same status and version checks as IsLicenseCodeValid, but it is
            // static and writes nothing to the log, so it can run without an instance or database.
            CryptoLicense license = new CryptoLicense(licenseCode, LicenseValidationKey);

            if (license.Status != LicenseStatus.Valid)
            {
                return false;
            }

            var features = GetEnabledFeatures(license);

            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.Major;

            if (assemblyVersion == 3)
            {
                if (!features.Contains(LicenseFeature.Version3)) return false;
            }
            else
            {
                return true;
            }

            return true;
        }

        public bool IsLicenseActivated(string licenseCode)
        {
            return false;
        }

        public bool SaveLicense(string licenseCode)
        {

            // Check to see if the AppSettings has been created
            var appSetting = db.AppSettings.FirstOrDefault();

            // If not created the first one to save the master data.
            if (appSetting == null)
            {
                // An empty table gets a new AppSettings row, so the code has somewhere to be
                // stored.
                appSetting = new AppSettings();
                db.AppSettings.Add(appSetting);
            }

            // Sets the LicenseCode entered on the activation page
            // to the LicenseCode inthe AppSettings
            appSetting.LicenseCode = licenseCode;

            // The first save stores the license code before the feature lookup below runs.
            db.SaveChanges();

            // MultipleUOM is turned on only when GetEnabledFeatures reports Cases. The second
            // SaveChanges stores that flag.
            if (GetEnabledFeatures().Contains(LicenseFeature.Cases))
            {
                appSetting.MultipleUOM = true;
                

            }
            else
            {
                appSetting.MultipleUOM = false;
                
            }

            db.SaveChanges();

            // Load the license from the saved LicenseCode
            License = new CryptoLicense(licenseCode,LicenseValidationKey);

            return true;

        }


        /// <summary>
        /// Check to see if a feature is enabled
        /// </summary>
        public bool IsFeatureEnabled(LicenseFeature feature)
        {
            // This reads the License property as it was last set by LoadLicense or SaveLicense.
            var result = License.IsFeaturePresent(feature, false);

            return result;
        }

        public List<LicenseFeature> GetEnabledFeatures()
        {
            List<LicenseFeature> features = new List<LicenseFeature>();

            // Every LicenseFeature value is tested, so the list follows Enum.GetValues order and
            // is empty when no feature is present.
            foreach (LicenseFeature feature in Enum.GetValues(typeof(LicenseFeature)))
            {
                if (IsFeatureEnabled(feature))
                {
                    features.Add(feature);
                }
            }

            return features;
        }

        /// <summary>
        /// Get Features that are Enabled
        /// </summary>
        private static List<LicenseFeature> GetEnabledFeatures(CryptoLicense license)
        {
            var features = new List<LicenseFeature>();

            foreach (LicenseFeature feature in Enum.GetValues(typeof(LicenseFeature)))
            {
                if (license.IsFeaturePresent(feature, false))
                {
                    features.Add(feature);
                }
            }

            return features;
        }

       
    }



}
