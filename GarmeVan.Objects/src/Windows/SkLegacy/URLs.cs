/*
 * Exposes the core legacy URL service to script callers, with one method per well-known URL plus a
 * lookup by name. Each call reads the core value at that moment, so later changes in the core
 * service show up here without any refresh.
 */
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.Contracts.SkLegacy;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class URLs : IURLs
    {
        private Contracts.IObjectModel objectModel;
        private Core.Contracts.SkLegacy.IURLs urls;
        private Core.Contracts.IEventHub eventHub;

        public URLs(Contracts.IObjectModel objectModel, Core.Contracts.SkLegacy.IURLs urls, Core.Contracts.IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.urls = urls;
        }

        public string getUrlByName(string name)
        {
            // The name is passed unchanged, and the core GetUrlByName decides what an unknown name
            // yields.
            return urls.GetUrlByName(name);
        }

        /// <summary>
        /// These method names keep the core property names, including the capitals, so script code
        /// calls them as Applications(), StartPage() and so on.
        /// </summary>
        public string Applications()
        {
            return urls.Applications;
        }

        public string BusyAnim()
        {
            return urls.BusyAnim;
        }

        public string Email()
        {
            return urls.Email;
        }

        public string Logout()
        {
            return urls.Logout;
        }

        public string MediaMail()
        {
            return urls.MediaMail;
        }

        public string NavError()
        {
            return urls.NavError;
        }

        public string Search()
        {
            return urls.Search;
        }

        public string SessionStartPage()
        {
            return urls.SessionStartPage;
        }

        public string StartPage()
        {
            return urls.StartPage;
        }
    }
}
