/*
 * Holds a named policy for choosing hosting providers for game rooms. Init must be called after
 * loading. It parses the ProviderPreferences JSON into weighted preferences, then builds
 * ProviderPreferencesSortedByWeights by repeated weighted random draws without replacement, so
 * each Init can yield a different order. GetPreferredProviderOrd reads that order and returns -1
 * until Init has succeeded or for a provider that is not in it. IsAllowed filters rooms by open
 * state, by AllowedProviders compared as enum names, and by a build match for Playfab and Gameye
 * rooms.
 */
namespace Common.Data.Entities.GameContext;

using Common;
using Common.Dto.Matchmaker;
using Common.Matchmaker;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

public class RoomSelectionPolicy
{
    [Key]
    public string Name { get; set; }
    public string ProviderPreferences { get; set; }
    public List<string> AllowedProviders { get; set; } = new List<string>();

    /// <summary>
    /// Built by Init rather than stored or serialized, and empty until Init first succeeds.
    /// </summary>
    [JsonIgnore]
    [NotMapped]
    public List<EnumHostingProvider> ProviderPreferencesSortedByWeights { get; private set; } = new List<EnumHostingProvider>();
   
    /// <summary>
    /// Returns false when deserializing throws or when sorting fails; in both cases the previous
    /// sorted order is left untouched.
    /// </summary>
    public bool Init()
    {
        List<HostProviderPreference> hostProviderPreferences;
        try
        {
            hostProviderPreferences = JsonConvert.DeserializeObject<List<HostProviderPreference>>(ProviderPreferences);
        }
        catch (Exception)
        {
            return false;
        }
        if(!SortProviderPreferencesByWeights(hostProviderPreferences))
        {
            return false;
        }

        return true;
    }

    private bool SortProviderPreferencesByWeights(List<HostProviderPreference> providerPreferences)
    {
        try
        {
            if (providerPreferences == null || providerPreferences.Count == 0)
            {
                return false;
            }

            List<EnumHostingProvider> sortedList = new List<EnumHostingProvider>();

            // Makes one draw per preference entry, and each pass excludes providers already
            // picked. Duplicate Provider entries empty the pool early, so a later pass gets null
            // and Init fails.
            for(int i=0; i<providerPreferences.Count;i++)
            {
                var providerPreferencesAvailable = providerPreferences.Where(x => !sortedList.Contains(x.Provider));

                var selectedProvider = GetRandomProviderByWeights(providerPreferencesAvailable);
                if(selectedProvider == null)
                {
                    return false;
                }
                sortedList.Add(selectedProvider.Provider);
            }

            ProviderPreferencesSortedByWeights = sortedList;

            return true;
        }
        catch (Exception)
        {
            return false;
        }

    }
    
    /// <summary>
    /// Uses roulette-wheel selection. With weights 3 and 1 the total is 4; a draw of 3.2 becomes
    /// 0.2 after the first weight, which is still positive, and -0.8 after the second, so the
    /// second provider is chosen. Draws up to 3 pick the first. An empty pool returns null, and
    /// all-zero weights return the first entry.
    /// </summary>
    private HostProviderPreference GetRandomProviderByWeights(IEnumerable<HostProviderPreference> providersList)
    {
        Random random = new Random();
        // Calculate the total weight
        double totalWeight = providersList.Sum(x => x.Weight);

        // Generate a random number between 0 and the total weight
        double randomNumber = random.NextDouble() * totalWeight;

        // Iterate through the object list and subtract the weight of each object from the random number
        foreach (var provider in providersList)
        {
            randomNumber -= provider.Weight;

            // If the random number falls within the range of the object's weight, return the object
            if (randomNumber <= 0)
            {
                return provider;
            }
        }

        // If no object is returned by the above loop, return null
        return null;
    }

    /// <summary>
    /// A lower index means a higher preference; the result is -1 for a provider that was not drawn
    /// or before Init has run.
    /// </summary>
    public int GetPreferredProviderOrd(EnumHostingProvider provider)
    {
        return ProviderPreferencesSortedByWeights.IndexOf(provider);
    }

    /// <summary>
    /// Stops at the first failed check; gameVersion supplies the single allowed Gameye build and
    /// the list of allowed Playfab builds.
    /// </summary>
    public bool IsAllowed(PhotonGameRoom room, GameVersion gameVersion)
    {
        if(!room.IsOpen)
        {
            return false;
        }

        // Compares the provider's enum name with the list using ordinal, case-sensitive string
        // equality, so entries must match EnumHostingProvider names exactly.
        if(!AllowedProviders.Contains(room.HostingProvider.ToString()))
        {
            return false;
        }

        if(!IsAllowedBuild(room, gameVersion.GmBuild, gameVersion.PfBuilds))
        {
            return false;
        }

        return true;
    }

    public bool IsAllowed(EnumHostingProvider provider)
    {
        return AllowedProviders.Contains(provider.ToString());
    }

    /// <summary>
    /// Rooms from providers other than Playfab and Gameye pass without any build check.
    /// </summary>
    private bool IsAllowedBuild(PhotonGameRoom room, string availableGmBuild, List<string> availablePfBuilds)
    {
        if (room.HostingProvider == EnumHostingProvider.Playfab)
        {
            return availablePfBuilds.Contains(room.PfBuild);
        }

        if(room.HostingProvider == EnumHostingProvider.Gameye)
        {           
            return room.GmBuild == availableGmBuild;
        }

        return true;
    }
}
