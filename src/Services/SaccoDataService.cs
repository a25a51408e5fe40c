/*
 * Holds a settable, initially empty in-memory list of SaccoChoiceDto entries.
 */
using SaccoMobileApp.Models;

namespace SaccoMobileApp.Services
{
    public class SaccoDataService
    {
        public List<SaccoChoiceDto> SaccoChoices { get; set; } = new();
    }
}
