using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections.ObjectModel;
using System.Globalization;
using Valbeto.Registration.Products;

namespace Valbeto.Registration
{
    /// <summary>
    /// Represents the collection of licensees.
    /// </summary>
    public class LicenseCollection
    {
        internal string name;
        internal string email;
        internal string company;
        internal Guid licenseId;
        internal DateTime generatedDate;
        internal DateTime installedDate;
        internal bool leasedFlag;
        internal IList<License> licenseItems = new List<License>();
        internal ReadOnlyCollection<License> licensesView;

        /// <summary>
        /// Gets the licensee's name.
        /// </summary>
        /// <value>The license's name.</value>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the licensee's email address.
        /// </summary>
        /// <value>The license's email.</value>
        public string Email
        {
            get { return email; }
        }

        /// <summary>
        /// Gets the licensee's company.
        /// </summary>
        /// <value>The licensee's company.</value>
        public string Company
        {
            get { return company; }
        }

        /// <summary>
        /// Gets the license's ID.
        /// </summary>
        /// <value>The license's ID.</value>
        public Guid LicenseID
        {
            get { return licenseId; }
        }

        /// <summary>
        /// Gets the date the license was generated.
        /// </summary>
        /// <value>The date the license was generated.</value>
        public DateTime Generated
        {
            get { return generatedDate; }
        }

        /// <summary>
        /// Gets the date the license was installed.
        /// </summary>
        /// <value>The date the license was installed.</value>
        public DateTime Installed
        {
            get { return installedDate; }
            internal set { installedDate = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the license is leased.
        /// </summary>
        /// <value>Whether the license is leased.</value>
        /// <remarks>
        /// <para>
        /// Leased licenses expire and cease to work in a certain period of time.
        /// </para>
        /// </remarks>
        public bool IsLeased 
        {
            get { return leasedFlag; }
            internal set { leasedFlag = value; }
        }

        /// <summary>
        /// Gets the collection of licenses.
        /// </summary>
        /// <value>The collection of licenses.</value>
        public ReadOnlyCollection<License> Licenses
        {
            get
            {
                // The view is created once and wraps the current list, so later additions to that
                // list show through it. If LicenseItems is later assigned a new list, the existing
                // view still wraps the old one.
                if (licensesView == null)
                    licensesView = new ReadOnlyCollection<License>(licenseItems);
                return licensesView;
            }
        }

        internal IList<License> LicenseItems
        {
            get { return licenseItems; }
            set { licenseItems = value; }
        }

        /// <summary>
        /// Parses the license XML.
        /// </summary>
        /// <param name="licenseXml">The license XML.</param>
        /// <returns>The parsed license collection.</returns>
        public static LicenseCollection ParseLicense(string licenseXml)
        {
            LicenseCollection collection = new LicenseCollection();

            XmlDocument doc = new XmlDocument();
            // Without a resolver, external DTDs and entities named in the document are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.LoadXml(licenseXml);

            // The root element must be named "licenses". If it is missing, SelectSingleNode
            // returns null and reading ChildNodes throws.
            XmlNodeList licenses = doc.SelectSingleNode("licenses").ChildNodes;
            foreach (XmlNode licenseInformationNode in licenses)
            {
                // Element names match case-sensitively and unknown elements are skipped. A
                // repeated scalar element overwrites the earlier value, while repeated licensedata
                // elements keep appending.
                switch (licenseInformationNode.Name)
                {
                    case "name":
                        collection.name = licenseInformationNode.InnerText;
                        break;
                    case "email":
                        collection.email = licenseInformationNode.InnerText;
                        break;
                    case "company":
                        collection.company = licenseInformationNode.InnerText;
                        break;
                    case "licenseid":
                        // A licence id that is not valid Guid text throws a FormatException and
                        // aborts the whole parse.
                        collection.licenseId = new Guid(licenseInformationNode.InnerText);
                        break;
                    case "generated":
                        // The text must match the fourteen-character pattern exactly, with no
                        // separators, or ParseExact throws.
                        collection.generatedDate = DateTime.ParseExact(licenseInformationNode.InnerText, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        break;
                    case "licensedata":
                        foreach (XmlNode licenseNode in licenseInformationNode.ChildNodes)
                        {
                            collection.licenseItems.Add(License.FromXml(licenseNode));
                        }
                        break;
                }
            }

            // This runs only after every licensedata item has been added, and it stops at the
            // first leased item.
            foreach (License license in collection.licenseItems)
            {
                if (license.IsLeased())
                {
                    collection.leasedFlag = true;
                    break;
                }
            }

            return collection;
        }
    }
}
