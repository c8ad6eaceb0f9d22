/*
 * Plain data for a mobile app: id, names, minimum version and store links. It has no Equals
 * override, so instances compare by reference.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using System.ComponentModel.DataAnnotations;

namespace FenvoVex.Model
{
    public class MobileApp
    {
        public int Id { get; set; }

        public string AppName { get; set; }

        public string DisplayName { get; set; }

        public string MinimumAppVersion { get; set; }

        public string PlayUrl { get; set; }

        public string AppleUrl { get; set; }
    }
}
