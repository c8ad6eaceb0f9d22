/*
 * Sends mode and setpoint commands for a hub's appliances through the API service, and keeps a
 * per-hub telemetry list in the Akavache local-machine cache under "ApplianceTelemetry" followed
 * by the hub id. Each command method can first write the state it expects into that cache and call
 * UpdateDisplay. It then sends the command, reads the appliances' overview back from the API,
 * checks each returned record against the requested change, stores the records that passed, and
 * calls UpdateDisplay again. The cached list is the state these methods share: the expected-state
 * helpers and the lock filter read it, and the command methods rewrite it at the end. Each command
 * method returns the ids it treats as failed. Where a method takes a token, cancellation escapes
 * it; other failures become log entries and toast messages.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Model;
using FenvoVex.Services;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Carousel;
using static Microsoft.Maui.ApplicationModel.Permissions;
using static System.Net.Mime.MediaTypeNames;
using Akavache;
using System.Reactive.Linq;

namespace FenvoVex.ViewModels;

/// <summary>
/// Subclasses only supply UpdateDisplay; the cache handling, command sending and read-back
/// verification are shared by every derived view model.
/// </summary>
public abstract class BaseViewModelApplianceCommunication : BaseViewModel
{
    /// <summary>
    /// API client used both to send commands and to read appliance overviews back for verification.
    /// </summary>
    public IAPIService _apiService;

    public BaseViewModelApplianceCommunication(INavigationService navigationService,
        IPopupService popupService, IAPIService apiService) : base(navigationService, popupService)
    {
        // The navigation and popup services go to the base view model; only the API client is kept
        // here.
        this._apiService = apiService;
    }

    #region Cache methods
    /// <summary>
    /// Rewrites a hub's cached telemetry list. Every record whose id is in applianceIds is dropped,
    /// then any record whose id appears in newTelemetryToAdd is dropped, and the new records are
    /// appended. Example: cache A,B,C with applianceIds [A,B] and new [A,D] gives C,A,D, so B
    /// leaves the cache because it was named but given no new record. A null or empty
    /// newTelemetryToAdd only removes records. Errors go to HandleError instead of being thrown.
    /// </summary>
    public async Task UpdateTelemetryInCacheForAppliances(string hubId, List<string> applianceIds, List<ApplianceOverview> newTelemetryToAdd = null)
    {
        try
        {
            // Catch turns a missing key or a failed read into an empty list, so a hub with no
            // cached telemetry starts from nothing instead of throwing.
            List<ApplianceOverview> telemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{hubId}")
                .Catch(Observable.Return(new List<ApplianceOverview>()));

            // The stored value itself can be null, which Catch does not cover, so this guard is
            // still needed before RemoveAll.
            if(telemetry == null)
            {
                telemetry = new List<ApplianceOverview>();
            }

            //Exclude any appliance IDs in the telemetry collection - these will be replaced by the ones in the new collection
            telemetry.RemoveAll(x => applianceIds.Contains(x.ApplianceId));

            if (newTelemetryToAdd != null && newTelemetryToAdd.Count > 0)
            {
                // Records with new telemetry are replaced even when their ids were not in
                // applianceIds, so no appliance ends up with two records in the list.
                var idsOfAppliancesWithNewTelem = newTelemetryToAdd.Select(t => t.ApplianceId).ToList();
                telemetry.RemoveAll(x => idsOfAppliancesWithNewTelem.Contains(x.ApplianceId));
                telemetry.AddRange(newTelemetryToAdd);
            }

            // The whole list is stored back under the single hub key; there is no separate cache
            // entry per appliance.
            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{hubId}", telemetry);
        }
        catch (Exception exception)
        {
            HandleError(exception);
        }
    }

    /// <summary>
    ///     Remove telemetry data for the specified appliances in the cache
    /// </summary>
    public async Task RemoveTelemetryInCacheForAppliances(string hubId, List<string> applianceIds)
    {
        try
        {
            // Same fallback as above: a missing or unreadable entry becomes an empty list.
            List<ApplianceOverview> telemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{hubId}")
                .Catch(Observable.Return(new List<ApplianceOverview>()));

            if(telemetry == null)
            {
                telemetry = new List<ApplianceOverview>();
            }
            // Keeps the records whose id is not listed, in their original order. Ids that are not
            // in the cache are ignored, and an empty applianceIds list stores the list back
            // unchanged.
            telemetry = telemetry.Where(x => !applianceIds.Contains(x.ApplianceId)).ToList();
            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{hubId}", telemetry);
        }
        catch (Exception exception)
        {
            // Failures are reported with the method name rather than thrown, so the awaiting
            // caller continues either way.
            HandleError(exception, "RemoveTelemetryInCacheForAppliances");
        }
    }
    #endregion
    #region command setters
    /// <summary>
    /// Applies one mode to several appliances on a hub and returns the ids it treats as failed.
    /// That is every requested id when the command itself fails, and otherwise the ids left with no
    /// record after verification. A null newModeToApply returns an empty list without any call.
    /// When updateDisplayAndCacheBeforeApplianceReplies is true, the expected state is cached and
    /// shown before the command. Cancellation through token propagates as
    /// OperationCanceledException, and any expected state already written stays in the cache.
    /// </summary>
    public async Task<List<string>> SetModeForAppliances(ApplianceModeSettings newModeToApply, string hubId, List<string> applianceIds, CancellationToken token, bool updateDisplayAndCacheBeforeApplianceReplies = true)
    {
        var applianceIdsInError = new List<string>();
        if (newModeToApply != null)
        {
            var telemetry = new List<ApplianceOverview>();

            // The fourth argument of Acr.UserDialogs' Loading decides whether the indicator is
            // shown, so the black-masked spinner appears only when the display is not pre-updated.
            // Disposing it at the end of the using block hides it again.
            using (_dialogs.Loading(LanguageResources.Loading, null, null, !updateDisplayAndCacheBeforeApplianceReplies, MaskType.Black))
            {
                //Update the cache - assume the command will be successful
                if (updateDisplayAndCacheBeforeApplianceReplies)
                {
                    // Checked before the cache is touched, so a call cancelled this early changes
                    // nothing.
                    token.ThrowIfCancellationRequested();
                    // Receives the expected records only for the listed appliances that were
                    // already cached; these are the reference values for judging the returned
                    // telemetry.
                    telemetry = await UpdateCacheWithExpectedTelemForChangingMode(newModeToApply, hubId, applianceIds);
                    await UpdateDisplay();
                }
                //Make the API call
                var setApplianceModeRequest = new SetApplianceModeRequest()
                {
                    ApplianceIds = await GetApplianceIdsWithoutAnyLock(hubId, applianceIds),
                    HubId = hubId,
                    Settings = newModeToApply
                };
                // The request carries only the ids not locked in the cache, but verification and
                // error reporting below still use the full applianceIds list. Example: ids [A,B]
                // with B locked sends [A] and then reads back both A and B.
                var commandSent = false;
                try
                {
                    token.ThrowIfCancellationRequested();

                    Logger.LogEvent($"Calling API to set mode for {setApplianceModeRequest.ApplianceIds.Count().ToString()} appliance(s): {newModeToApply.ApplianceModes}", this);
                    // When every appliance is locked the request list is empty, and the API is
                    // skipped with commandSent set to true, so the read-back and cache refresh
                    // still run. A false reply is turned into an exception so it takes the same
                    // path as a transport failure.
                    commandSent = !setApplianceModeRequest.ApplianceIds.Any() || await _apiService.SetModeForAppliances(setApplianceModeRequest);
                    if (!commandSent) throw new InvalidOperationException("API did not accept the mode command");
                }
                catch (Exception exception)
                {
                    // OperationCanceledException, including its TaskCanceledException subclass, is
                    // rethrown so that a cancellation is never shown as a hub that did not
                    // respond.
                    if (exception is OperationCanceledException)
                    {
                        throw;
                    }
                    Logger.LogEvent("Hub did not respond when setting mode", this);
                    Logger.LogException(exception, this);
                    ShowToastMessage(LanguageResources.HubDidNotRespond);
                    // Every requested id is reported as failed, not just the ids that were sent.
                    // The cache keeps whatever expected state was written before the command.
                    applianceIdsInError = applianceIds;
                }

                // When the command failed, nothing below runs, so the display is not refreshed a
                // second time on that path.
                if (commandSent)
                {
                    Logger.LogEvent("Command sent to appliance(s) - calling API to get latest status", this);
                    var updatedTelemetry = new List<ApplianceOverview>();
                    var applianceIdsWhoseTelemetryReturnedCorrectly = new List<string>();
                    var applianceIdsWhoseTelemetryDidNotReturn = new List<string>();
                    // Collects ids whose boost did not take effect. It is used only to choose
                    // between the two storage-heater boost messages.
                    var appliancesWithLimitedBoost = new List<string>();

                    try
                    {
                        token.ThrowIfCancellationRequested();
                        // Reads back all requested appliances, locked ones included. If this
                        // throws, both lists stay empty, the outer catch logs the error, and the
                        // count check below treats every id as failed.
                        updatedTelemetry = await _apiService.GetApplianceOverview(hubId, applianceIds);

                        Logger.LogEvent($"{updatedTelemetry.Count().ToString()} updated telem record returned from cloud - updating cache", this);

                        // Starts as every id that came back; ids are removed from it once their
                        // check fails.
                        applianceIdsWhoseTelemetryReturnedCorrectly = updatedTelemetry.Select(x => x.ApplianceId).ToList();
                        var appliancesWithIncorrectTelem = new List<string>();

                        token.ThrowIfCancellationRequested();
                        //Log which appliances didn't update with correct telem
                        foreach (var id in applianceIdsWhoseTelemetryReturnedCorrectly)
                        {
                            try
                            {
                                // The returned record is looked up again by id. The expected
                                // record is null when the appliance was not cached, or when the
                                // cache was not pre-updated, because telemetry then stays an empty
                                // list.
                                var telemReturnedForAppliance = updatedTelemetry.First(x => x.ApplianceId == id);
                                var telemexpectedForAppliance = telemetry.FirstOrDefault(x => x.ApplianceId == id);

                                // Modes outside this list, such as Eco and Manual, are compared as
                                // whole flag values with the expected record. The listed modes,
                                // and any mode with no expected record, go to the switch, which
                                // checks only the one requested flag. For example, expected Eco
                                // and returned Eco|Boost fails the exact comparison but would pass
                                // the flag check.
                                if (telemexpectedForAppliance != null
                                    && newModeToApply.ApplianceModes != EApplianceModes.Advance
                                    && newModeToApply.ApplianceModes != EApplianceModes.Boost
                                    && newModeToApply.ApplianceModes != EApplianceModes.Away
                                    && newModeToApply.ApplianceModes != EApplianceModes.FrostProtect
                                    && newModeToApply.ApplianceModes != EApplianceModes.TimerMode)
                                {
                                    // An appliance that reports HasLock is never marked incorrect,
                                    // whatever mode it shows; the same holds in every branch
                                    // below.
                                    if (telemReturnedForAppliance.ApplianceModes != telemexpectedForAppliance.ApplianceModes &&
                                        !telemReturnedForAppliance.HasLock)
                                    {
                                        Logger.LogEvent("Appliance did not change to expected mode", this);
                                        appliancesWithIncorrectTelem.Add(id);
                                        // Removing the record keeps the unconfirmed state out of
                                        // the cache update below, and it makes the id count as
                                        // failed.
                                        updatedTelemetry.Remove(telemReturnedForAppliance);
                                    }
                                }
                                else
                                {
                                    var mode = newModeToApply.ApplianceModes;
                                    switch (mode)
                                    {
                                        case EApplianceModes.Advance:
                                            // Status decides the direction: Active expects the
                                            // Advance flag to be set, and any other status expects
                                            // it to be cleared. Boost and Away below follow the
                                            // same pattern.
                                            if (newModeToApply.Status == ApplianceModeStatus.Active)
                                            {
                                                if (!telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.Advance) && !telemReturnedForAppliance.HasLock)
                                                {
                                                    Logger.LogEvent("Appliance did not change to advance mode.  ID: " + id, this);
                                                    appliancesWithIncorrectTelem.Add(id);
                                                    updatedTelemetry.Remove(telemReturnedForAppliance);
                                                }
                                            }
                                            else
                                            {
                                                if (telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.Advance) &&
                                                    !telemReturnedForAppliance.HasLock)
                                                {
                                                    Logger.LogEvent("Appliance did not turn off advance.  ID: " + id, this);
                                                    appliancesWithIncorrectTelem.Add(id);
                                                    updatedTelemetry.Remove(telemReturnedForAppliance);
                                                }
                                            }
                                            break;
                                        case EApplianceModes.Boost:
                                            if (newModeToApply.Status == ApplianceModeStatus.Active)
                                            {
                                                // Boost counts as applied only when the flag is set,
                                                // BoostDuration is non-zero and ModeExtraInfo is not
                                                // the empty string. A null ModeExtraInfo passes this
                                                // part of the test.
                                                if ((!telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.Boost) ||
                                                     telemReturnedForAppliance.BoostDuration == 0 ||
                                                     telemReturnedForAppliance.ModeExtraInfo == string.Empty) &&
                                                    !telemReturnedForAppliance.HasLock
                                                    )
                                                {
                                                    Logger.LogEvent("Appliance did not change to boost mode.  ID: " + id, this);
                                                    appliancesWithIncorrectTelem.Add(id);
                                                    // Unlike the other cases, the returned record stays
                                                    // in updatedTelemetry. The appliance is therefore
                                                    // not among the failed ids returned, and its
                                                    // reported state is written to the cache below.
                                                    appliancesWithLimitedBoost.Add(id);
                                                }
                                            }
                                            else
                                            {
                                                if (telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.Boost) &&
                                                    !telemReturnedForAppliance.HasLock)
                                                {
                                                    Logger.LogEvent("Appliance did not turn off boost.  ID: " + id, this);
                                                    appliancesWithIncorrectTelem.Add(id);
                                                    updatedTelemetry.Remove(telemReturnedForAppliance);
                                                }
                                            }
                                            break;
                                        case EApplianceModes.Away:
                                            if (newModeToApply.Status == ApplianceModeStatus.Active)
                                            {
                                                if (!telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.Away) &&
                                                    !telemReturnedForAppliance.HasLock)
                                                {
                                                    Logger.LogEvent("Appliance did not change to away mode.  ID: " + id, this);
                                                    appliancesWithIncorrectTelem.Add(id);
                                                    updatedTelemetry.Remove(telemReturnedForAppliance);
                                                }
                                            }
                                            else
                                            {
                                                if (telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.Away) && !telemReturnedForAppliance.HasLock)
                                                {
                                                    Logger.LogEvent("Appliance did not turn off away mode.  ID: " + id, this);
                                                    appliancesWithIncorrectTelem.Add(id);
                                                    updatedTelemetry.Remove(telemReturnedForAppliance);
                                                }
                                            }
                                            break;
                                        // Eco, Manual, FrostProtect and TimerMode have no Status
                                        // branch; only the presence of the requested flag is
                                        // checked. Modes with no case here are accepted without
                                        // any check.
                                        case EApplianceModes.Eco:
                                            if (!telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.Eco) && !telemReturnedForAppliance.HasLock)
                                            {
                                                Logger.LogEvent("Appliance did not change to eco mode.  ID: " + id, this);
                                                appliancesWithIncorrectTelem.Add(id);
                                                updatedTelemetry.Remove(telemReturnedForAppliance);
                                            }
                                            break;
                                        case EApplianceModes.FrostProtect:
                                            if (!telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.FrostProtect) && !telemReturnedForAppliance.HasLock)
                                            {
                                                Logger.LogEvent("Appliance did not change to frost mode.  ID: " + id, this);
                                                appliancesWithIncorrectTelem.Add(id);
                                                updatedTelemetry.Remove(telemReturnedForAppliance);
                                            }
                                            break;
                                        case EApplianceModes.Manual:
                                            if (!telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.Manual) && !telemReturnedForAppliance.HasLock)
                                            {
                                                Logger.LogEvent("Appliance did not change to manual mode.  ID: " + id, this);
                                                appliancesWithIncorrectTelem.Add(id);
                                                updatedTelemetry.Remove(telemReturnedForAppliance);
                                            }
                                            break;
                                        case EApplianceModes.TimerMode:
                                            if (!telemReturnedForAppliance.ApplianceModes.HasFlag(EApplianceModes.TimerMode) && !telemReturnedForAppliance.HasLock)
                                            {
                                                Logger.LogEvent("Appliance did not change to timer mode.  ID: " + id, this);
                                                appliancesWithIncorrectTelem.Add(id);
                                                updatedTelemetry.Remove(telemReturnedForAppliance);
                                            }
                                            break;
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                if (exception is OperationCanceledException)
                                {
                                    throw;
                                }
                                // Any other error while checking one appliance marks only that
                                // appliance as incorrect. Its record stays in updatedTelemetry, so
                                // it is still written to the cache and is not among the failed
                                // ids.
                                appliancesWithIncorrectTelem.Add(id);
                                Logger.LogEvent("Error checking telem is valid: " + exception.Message, this);
                            }
                        }
                        Logger.LogEvent($"Number of appliances with incorrect telem: {appliancesWithIncorrectTelem.Count()}", this);
                        // From here the list holds only ids that passed. It drives both the
                        // failure check and which cached records are replaced.
                        applianceIdsWhoseTelemetryReturnedCorrectly.RemoveAll(x => appliancesWithIncorrectTelem.Contains(x));
                    }
                    catch (Exception exception)
                    {
                        if (exception is OperationCanceledException)
                        {
                            throw;
                        }
                        // A failed read-back is only logged. The lists keep whatever they held,
                        // and the count check below reports the missing ids.
                        Logger.LogException(exception, this);
                    }

                    // Counts are compared rather than sets, so any shortfall triggers the error
                    // path. Example: ids [A,B,C], the API returns A and B, and B is removed for
                    // the wrong mode. One id passes against three requested, so the failed ids
                    // become [B,C].
                    if (applianceIdsWhoseTelemetryReturnedCorrectly.Count() != applianceIds.Count())
                    {
                        // Failed ids are the requested ids with no record left in
                        // updatedTelemetry. This is why a boost-limited appliance, whose record
                        // was kept, is not among them.
                        applianceIdsWhoseTelemetryDidNotReturn = applianceIds.Except(updatedTelemetry.Select(x => x.ApplianceId).ToList()).ToList();
                        applianceIdsInError = applianceIdsWhoseTelemetryDidNotReturn;

                        // Zone data comes from a separate per-hub cache entry. A failed read gives
                        // no zones, and so the generic non-response message.
                        List<Zone> zones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{hubId}")
                            .Catch(Observable.Return(new List<Zone>()));
                        var appliances = zones.SelectMany(x => x.Appliances)
                            .Where(a => applianceIds.Contains(a.ApplianceId))
                            .ToList();
                        // Only the appliance type string is consulted, and one matching appliance
                        // among the requested ones is enough to switch to the boost-limit message.
                        var storageHeater = appliances.FirstOrDefault(x => x.ApplianceType == "Quantum" || x.ApplianceType == "Storage Heater");

                        if (storageHeater != null
                            && newModeToApply.ApplianceModes == EApplianceModes.Boost
                            && newModeToApply.Status == ApplianceModeStatus.Active)
                        {
                            // The count version is used when some, but not all, requested
                            // appliances hit the boost limit; when none or all did, the general
                            // message is shown. Example: 3 requested with 1 limited gives the
                            // formatted message with 1.
                            ShowToastMessage(appliancesWithLimitedBoost.Count < applianceIds.Count && appliancesWithLimitedBoost.Count != 0
                                ? string.Format(LanguageResources.Boost4HoursPerDayAppliances, appliancesWithLimitedBoost.Count)
                                : LanguageResources.Boost4HoursPerDay);
                        }
                        else
                        {
                            // One failed id, or zero when the only shortfall is a kept
                            // boost-limited record, gives the single-appliance message; two or
                            // more gives the count message.
                            ShowToastMessage(applianceIdsWhoseTelemetryDidNotReturn.Count() > 1 ? string.Format(LanguageResources.XAppliancesDidNotRespond, applianceIdsWhoseTelemetryDidNotReturn.Count()) : LanguageResources.OneAppliancesDidNotRespond);
                        }
                        token.ThrowIfCancellationRequested();
                    }
                    // Replaces the cached records of the ids that passed, and of any id whose
                    // returned record was kept. Other appliances keep their earlier cached
                    // records, including expected states written before the command.
                    await UpdateTelemetryInCacheForAppliances(hubId, applianceIdsWhoseTelemetryReturnedCorrectly, updatedTelemetry);
                    token.ThrowIfCancellationRequested();
                    // Second refresh, after the verified records are stored; the preceding
                    // cancellation check skips it for a cancelled caller.
                    await UpdateDisplay();
                }
            }
        }

        // Empty when every appliance passed, or when newModeToApply was null.
        return applianceIdsInError;
    }

    /// <summary>
    /// Same flow as SetModeForAppliances, applied to a setpoint and without cancellation. There is
    /// no token, and every exception is caught and logged. Locked appliances are left out of the
    /// request, and an empty request skips the API call. The returned ids are every requested id
    /// when the command fails, and otherwise the ids with no verified record.
    /// </summary>
    public async Task<List<string>> UpdateSetpointTemperatureForAppliances(byte newTemperature, string hubId, List<string> applianceIds, bool updateDisplayAndCacheBeforeApplianceReplies = true)
    {
        var applianceIdsInError = new List<string>();

        var telemetry = new List<ApplianceOverview>();

        using (_dialogs.Loading(LanguageResources.Loading, null, null, !updateDisplayAndCacheBeforeApplianceReplies, MaskType.Black))
        {
            //Update the cache - assume the command will be successful
            if (updateDisplayAndCacheBeforeApplianceReplies)
            {
                // Unlike the mode path, this receives the hub's whole cached list, not only the
                // listed appliances; the lookups by id below work the same either way.
                telemetry = await UpdateCacheWithExpectedTelemForChangingTemp(newTemperature, hubId, applianceIds);
                await UpdateDisplay();
            }
            //Make the command
            var setApplianceSetpointTemperatureRequest = new SetApplianceSetpointTemperatureRequest();
            // Locked appliances are filtered out using the cache as it stands after the
            // pre-update, which does not change lock state.
            setApplianceSetpointTemperatureRequest.ApplianceIds = await GetApplianceIdsWithoutAnyLock(hubId, applianceIds);
            setApplianceSetpointTemperatureRequest.HubId = hubId;
            setApplianceSetpointTemperatureRequest.Temperature = newTemperature;

            var @continue = false;
            try
            {
                // The log counts all requested appliances, which can be more than the unlocked ids
                // actually sent.
                Logger.LogEvent($"Calling API to update setpoint temp for {applianceIds.Count} appliances", this);
                // An empty id list counts as accepted without calling the API; a false reply
                // becomes an exception and marks every requested id as failed.
                @continue = !setApplianceSetpointTemperatureRequest.ApplianceIds.Any() || await _apiService.ApiSetApplianceSetpointTemperature(setApplianceSetpointTemperatureRequest);
                if (!@continue) throw new InvalidOperationException("API did not accept the setpoint command");
            }
            catch (Exception exception)
            {
                Logger.LogEvent("Hub did not respond", this);
                Logger.LogException(exception, this);
                ShowToastMessage(LanguageResources.HubDidNotRespond);
                applianceIdsInError = applianceIds;
            }
            if (@continue)
            {
                var updatedTelemetry = new List<ApplianceOverview>();
                var applianceIdsWhoseTelemetryReturnedCorrectly = new List<string>();
                var applianceIdsWhoseTelemetryDidNotReturn = new List<string>();
                try
                {
                    Logger.LogEvent("Command sent - calling API to return latest status", this);
                    updatedTelemetry = await _apiService.GetApplianceOverview(hubId, applianceIds);

                    Logger.LogEvent($"Telem returned for {updatedTelemetry.Count} appliances", this);
                    // Starts as every id that came back; ids that fail the comparison are removed
                    // after the loop.
                    applianceIdsWhoseTelemetryReturnedCorrectly = updatedTelemetry.Select(x => x.ApplianceId).ToList();
                    var appliancesWithIncorrectTelem = new List<string>();
                    //Log which appliances didn't update with correct telem
                    foreach (var id in applianceIdsWhoseTelemetryReturnedCorrectly)
                    {
                        try
                        {
                            var telemReturnedForAppliance = updatedTelemetry.First(x => x.ApplianceId == id);
                            var telemexpectedForAppliance = telemetry.FirstOrDefault(x => x.ApplianceId == id);
                            if (telemexpectedForAppliance != null)
                            {
                                // Setpoints are compared exactly. The expected value is the
                                // requested byte stored as a short, so both branches compare
                                // against the same number.
                                if (telemReturnedForAppliance.ActiveSetPointTemperature != telemexpectedForAppliance.ActiveSetPointTemperature &&
                                                    !telemReturnedForAppliance.HasLock)
                                {
                                    Logger.LogEvent($"Temp did not update to expected value.  Appliance ID: {id}", this);
                                    appliancesWithIncorrectTelem.Add(id);
                                    updatedTelemetry.Remove(telemReturnedForAppliance);
                                }
                            }
                            else
                            {
                                // Without an expected value the returned setpoint is compared
                                // with the requested temperature. This is always the case when
                                // the cache was not pre-updated, because the telemetry list is
                                // then empty.
                                if (telemReturnedForAppliance.ActiveSetPointTemperature != newTemperature &&
                                    !telemReturnedForAppliance.HasLock)
                                {
                                    Logger.LogEvent($"Temp did not update to expected value.  Appliance ID: {id}", this);
                                    appliancesWithIncorrectTelem.Add(id);
                                    updatedTelemetry.Remove(telemReturnedForAppliance);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // An error while checking one appliance is only logged, so that
                            // appliance still counts as verified.
                            Logger.LogEvent("Error checking telem is valid: " + exception.Message, this);
                        }
                    }
                    // Leaves only the ids whose setpoint matched or whose reply reported HasLock.
                    applianceIdsWhoseTelemetryReturnedCorrectly.RemoveAll(x => appliancesWithIncorrectTelem.Contains(x));
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, this);
                }
                // Any shortfall against the requested count marks the ids without a remaining
                // record as failed, as in the mode path.
                if (applianceIdsWhoseTelemetryReturnedCorrectly.Count() != applianceIds.Count())
                {
                    applianceIdsWhoseTelemetryDidNotReturn = applianceIds.Except(updatedTelemetry.Select(x => x.ApplianceId).ToList()).ToList();
                    applianceIdsInError = applianceIdsWhoseTelemetryDidNotReturn;
                    ShowToastMessage(applianceIdsWhoseTelemetryDidNotReturn.Count() > 1 ? string.Format(LanguageResources.XAppliancesDidNotRespond, applianceIdsWhoseTelemetryDidNotReturn.Count()) : LanguageResources.OneAppliancesDidNotRespond);
                }
                // Only the verified records replace cached ones; the display then refreshes from
                // that state.
                await UpdateTelemetryInCacheForAppliances(hubId, applianceIdsWhoseTelemetryReturnedCorrectly, updatedTelemetry);
                await UpdateDisplay();
            }
        }

        return applianceIdsInError;
    }

    /// <summary>
    /// Hot-water variant of the mode command. Every listed id is sent, locked or not, and the
    /// result of the expected-state cache write is not kept. Verification requires the returned
    /// mode to equal the requested mode exactly. An empty applianceIds list still calls the API.
    /// </summary>
    public async Task<List<string>> SetModeForHWAppliances(ApplianceModeSettings newModeToApply, string hubId, List<string> applianceIds, CancellationToken token, bool updateDisplayAndCacheBeforeApplianceReplies = true)
    {
        var applianceIdsInError = new List<string>();

        if (newModeToApply != null)
        {
            using (_dialogs.Loading(LanguageResources.Loading, null, null, !updateDisplayAndCacheBeforeApplianceReplies, MaskType.Black))
            {
                //Update the cache - assume the command will be successful
                if (updateDisplayAndCacheBeforeApplianceReplies)
                {
                    token.ThrowIfCancellationRequested();
                    // The returned list is not used, because verification compares directly
                    // against newModeToApply.
                    await UpdateCacheWithExpectedTelemForChangingHWMode(newModeToApply, hubId, applianceIds);
                    await UpdateDisplay();
                }
                //Make the command
                var setApplianceModeRequest = new SetApplianceModeRequest()
                {
                    ApplianceIds = applianceIds,
                    HubId = hubId,
                    Settings = newModeToApply
                };
                var commandSent = false;
                try
                {
                    token.ThrowIfCancellationRequested();

                    Logger.LogEvent("Calling API to set mode for HWC", this);
                    // There is no lock filtering and no empty-list shortcut here. A false reply
                    // becomes an exception and marks every id as failed.
                    commandSent = await _apiService.SetModeForHWAppliances(setApplianceModeRequest);
                    if (!commandSent) throw new InvalidOperationException("API did not accept the mode command");
                }
                catch (Exception exception)
                {
                    if (exception is OperationCanceledException)
                    {
                        throw;
                    }

                    Logger.LogEvent("Exception returned from API", this);
                    Logger.LogException(exception, this);
                    ShowToastMessage(LanguageResources.HubDidNotRespond);
                    applianceIdsInError = applianceIds;
                }

                if (commandSent)
                {
                    var updatedTelemetry = new List<ApplianceOverview>();
                    var applianceIdsWhoseTelemetryReturnedCorrectly = new List<string>();
                    var applianceIdsWhoseTelemetryDidNotReturn = new List<string>();

                    try
                    {
                        token.ThrowIfCancellationRequested();
                        Logger.LogEvent("Command sent - calling API to read current status", this);
                        // Reads back every requested appliance; if this throws, all ids end up
                        // failed through the count check.
                        updatedTelemetry = await _apiService.GetApplianceOverview(hubId, applianceIds);

                        Logger.LogEvent($"API returned telem for {updatedTelemetry.Count().ToString()} appliances", this);
                        applianceIdsWhoseTelemetryReturnedCorrectly = updatedTelemetry.Select(x => x.ApplianceId).ToList();
                        var appliancesWithIncorrectTelem = new List<string>();
                        token.ThrowIfCancellationRequested();
                        //Log which appliances didn't update with correct telem
                        foreach (var id in applianceIdsWhoseTelemetryReturnedCorrectly)
                        {
                            try
                            {
                                var telemReturnedForAppliance = updatedTelemetry.First(x => x.ApplianceId == id);

                                // Exact equality with no HasLock exception. A reply with any extra
                                // flag, or a locked appliance that kept its mode, counts as
                                // failed.
                                if (telemReturnedForAppliance.ApplianceModes != newModeToApply.ApplianceModes)
                                {
                                    Logger.LogEvent("Appliance did not change to expected mode: " + id, this);
                                    appliancesWithIncorrectTelem.Add(id);
                                    updatedTelemetry.Remove(telemReturnedForAppliance);
                                }
                            }
                            catch (Exception exception)
                            {
                                // An error while checking one appliance is only logged, so that
                                // appliance still counts as verified.
                                Logger.LogEvent("Error checking telem is valid: " + exception.Message, this);
                            }
                        }
                        // Leaves only ids whose reported mode matched the request.
                        applianceIdsWhoseTelemetryReturnedCorrectly.RemoveAll(x => appliancesWithIncorrectTelem.Contains(x));
                    }
                    catch (Exception exception)
                    {
                        if (exception is OperationCanceledException)
                        {
                            throw;
                        }
                        Logger.LogException(exception, this);
                    }
                    if (applianceIdsWhoseTelemetryReturnedCorrectly.Count() != applianceIds.Count())
                    {
                        // Failed ids are the requested ids whose record was removed or never
                        // returned.
                        applianceIdsWhoseTelemetryDidNotReturn = applianceIds.Except(updatedTelemetry.Select(x => x.ApplianceId).ToList()).ToList();
                        applianceIdsInError = applianceIdsWhoseTelemetryDidNotReturn;
                        // Checked before the toast, so a cancelled caller sees no message.
                        token.ThrowIfCancellationRequested();
                        ShowToastMessage(applianceIdsWhoseTelemetryDidNotReturn.Count() > 1 ? string.Format(LanguageResources.XAppliancesDidNotRespond, applianceIdsWhoseTelemetryDidNotReturn.Count()) : LanguageResources.OneAppliancesDidNotRespond);
                    }
                    token.ThrowIfCancellationRequested();
                    // Replaces the verified records in the cache, then refreshes the display.
                    await UpdateTelemetryInCacheForAppliances(hubId, applianceIdsWhoseTelemetryReturnedCorrectly, updatedTelemetry);
                    await UpdateDisplay();
                }
            }
        }

        return applianceIdsInError;
    }

    /// <summary>
    /// Heat pump hot-water variant. Like SetModeForHWAppliances it sends every listed id, but each
    /// reply is compared with the expected record from the pre-update, where Boost and Holiday also
    /// carry the Normal flag.
    /// </summary>
    public async Task<List<string>> SetModeForHeatPumpHWAppliances(ApplianceModeSettings newModeToApply, string hubId, List<string> applianceIds, CancellationToken token, bool updateDisplayAndCacheBeforeApplianceReplies = true)
    {
        var applianceIdsInError = new List<string>();

        if (newModeToApply != null)
        {
            var telemetry = new List<ApplianceOverview>();

            using (_dialogs.Loading(LanguageResources.Loading, null, null, !updateDisplayAndCacheBeforeApplianceReplies, MaskType.Black))
            {
                //Update the cache - assume the command will be successful
                if (updateDisplayAndCacheBeforeApplianceReplies)
                {
                    token.ThrowIfCancellationRequested();
                    // Keeps the hub's whole cached list, which supplies the expected mode for each
                    // appliance.
                    telemetry = await UpdateCacheWithExpectedTelemForChangingHeatPumpHWMode(newModeToApply, hubId, applianceIds);
                    await UpdateDisplay();
                }
                //Make the command
                var setApplianceModeRequest = new SetApplianceModeRequest()
                {
                    ApplianceIds = applianceIds,
                    HubId = hubId,
                    Settings = newModeToApply
                };
                var commandSent = false;
                try
                {
                    token.ThrowIfCancellationRequested();

                    Logger.LogEvent("Calling API to set mode for HWC", this);
                    // A false reply becomes an exception and marks every requested id as failed.
                    commandSent = await _apiService.SetModeForHeatPumpHWAppliances(setApplianceModeRequest);
                    if (!commandSent) throw new InvalidOperationException("API did not accept the mode command");
                }
                catch (Exception exception)
                {
                    if (exception is OperationCanceledException)
                    {
                        throw;
                    }

                    Logger.LogEvent("Exception returned from API", this);
                    Logger.LogException(exception, this);
                    ShowToastMessage(LanguageResources.HubDidNotRespond);
                    applianceIdsInError = applianceIds;
                }

                if (commandSent)
                {
                    var updatedTelemetry = new List<ApplianceOverview>();
                    var applianceIdsWhoseTelemetryReturnedCorrectly = new List<string>();
                    var applianceIdsWhoseTelemetryDidNotReturn = new List<string>();

                    try
                    {
                        token.ThrowIfCancellationRequested();
                        Logger.LogEvent("Command sent - calling API to read current status", this);
                        // Reads back every requested appliance for comparison with the expected
                        // records.
                        updatedTelemetry = await _apiService.GetApplianceOverview(hubId, applianceIds);

                        Logger.LogEvent($"API returned telem for {updatedTelemetry.Count().ToString()} appliances", this);
                        applianceIdsWhoseTelemetryReturnedCorrectly = updatedTelemetry.Select(x => x.ApplianceId).ToList();
                        var appliancesWithIncorrectTelem = new List<string>();
                        token.ThrowIfCancellationRequested();
                        //Log which appliances didn't update with correct telem
                        foreach (var id in applianceIdsWhoseTelemetryReturnedCorrectly)
                        {
                            try
                            {
                                var telemReturnedForAppliance = updatedTelemetry.First(x => x.ApplianceId == id);
                                var telemexpectedForAppliance = telemetry.FirstOrDefault(x => x.ApplianceId == id);
                                // The expected mode comes from the pre-update, so a Holiday
                                // request needs the reply to equal Holiday|Normal, not Holiday
                                // alone; there is no HasLock exception here.
                                if (telemReturnedForAppliance.ApplianceModes != telemexpectedForAppliance.ApplianceModes)
                                {
                                    Logger.LogEvent($"Appliance did not change to expected mode: {id}", this);
                                    appliancesWithIncorrectTelem.Add(id);
                                    updatedTelemetry.Remove(telemReturnedForAppliance);
                                }
                            }
                            catch (Exception exception)
                            {
                                // An error while checking one appliance is only logged, so that
                                // appliance still counts as verified.
                                Logger.LogEvent("Error checking telem is valid: " + exception.Message, this);
                            }
                        }
                        applianceIdsWhoseTelemetryReturnedCorrectly.RemoveAll(x => appliancesWithIncorrectTelem.Contains(x));
                    }
                    catch (Exception exception)
                    {
                        if (exception is OperationCanceledException)
                        {
                            throw;
                        }
                        Logger.LogException(exception, this);
                    }
                    if (applianceIdsWhoseTelemetryReturnedCorrectly.Count() != applianceIds.Count())
                    {
                        // Failed ids are the requested ids whose record was removed or never
                        // returned.
                        applianceIdsWhoseTelemetryDidNotReturn = applianceIds.Except(updatedTelemetry.Select(x => x.ApplianceId).ToList()).ToList();
                        applianceIdsInError = applianceIdsWhoseTelemetryDidNotReturn;
                        token.ThrowIfCancellationRequested();
                        ShowToastMessage(applianceIdsWhoseTelemetryDidNotReturn.Count() > 1 ? string.Format(LanguageResources.XAppliancesDidNotRespond, applianceIdsWhoseTelemetryDidNotReturn.Count()) : LanguageResources.OneAppliancesDidNotRespond);
                    }
                    token.ThrowIfCancellationRequested();
                    // Only verified records replace cached ones before the display refreshes.
                    await UpdateTelemetryInCacheForAppliances(hubId, applianceIdsWhoseTelemetryReturnedCorrectly, updatedTelemetry);
                    await UpdateDisplay();
                }
            }
        }

        return applianceIdsInError;
    }
    #endregion
    #region cloud methods
    /// <summary>
    /// Writes into the hub's cached telemetry the state each listed appliance should reach after
    /// the mode command, and returns those edited records. Only appliances already in the cache are
    /// edited, and records with HasLock are skipped, though still stored back unchanged. The
    /// records are changed in place, so the returned list and the stored list hold the same edited
    /// objects.
    /// </summary>
    private async Task<List<ApplianceOverview>> UpdateCacheWithExpectedTelemForChangingMode(ApplianceModeSettings newModeToApply, string hubId, List<string> applianceIds)
    {
        var telemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{hubId}")
            .Catch(Observable.Return(new List<ApplianceOverview>()));

        if(telemetry == null)
        {
            telemetry = new List<ApplianceOverview>();
        }
        
        // Ids with no cached record get no expected state, and they are absent from the returned
        // list.
        var existingTelem = telemetry.Where(x => applianceIds.Contains(x.ApplianceId)).ToList();
        try
        {
            foreach (var applianceTelem in existingTelem)
            {
                if (applianceTelem.HasLock)
                {
                    continue;
                }

                // Flags are added with | and removed with & ~, so other flags survive. For
                // example, Manual|Boost with an active Away request becomes Manual|Away.
                var mode = newModeToApply.ApplianceModes;
                switch (mode)
                {
                    case EApplianceModes.Advance:
                        if (newModeToApply.Status == ApplianceModeStatus.Active)
                        {
                            if (!applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Advance))
                            {
                                applianceTelem.ApplianceModes = applianceTelem.ApplianceModes | EApplianceModes.Advance;
                            }
                            // Advance sets the requested setpoint both when it is turned on and
                            // when it is turned off.
                            applianceTelem.ActiveSetPointTemperature = newModeToApply.Temperature;
                        }
                        else
                        {
                            if (applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Advance))
                            {
                                applianceTelem.ApplianceModes = applianceTelem.ApplianceModes & ~EApplianceModes.Advance;
                            }
                            applianceTelem.ActiveSetPointTemperature = newModeToApply.Temperature;
                        }
                        break;
                    case EApplianceModes.Boost:
                        if (newModeToApply.Status == ApplianceModeStatus.Active)
                        {
                            if (!applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Boost))
                            {
                                applianceTelem.ApplianceModes = applianceTelem.ApplianceModes | EApplianceModes.Boost;
                            }
                            applianceTelem.ActiveSetPointTemperature = newModeToApply.Temperature;
                            // BoostDuration takes the requested Time; the read-back check later
                            // requires a non-zero duration.
                            applianceTelem.BoostDuration = newModeToApply.Time;
                        }
                        else
                        {
                            if (applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Boost))
                            {
                                applianceTelem.ApplianceModes = applianceTelem.ApplianceModes & ~EApplianceModes.Boost;
                            }
                        }
                        break;
                    case EApplianceModes.TimerMode:
                        if (applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Boost))
                        {
                            applianceTelem.ApplianceModes = applianceTelem.ApplianceModes & ~EApplianceModes.Boost;
                        }
                        
                        // The whole mode value is replaced by the request, so no other flags
                        // remain; StatusTwo is copied along with it.
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes;
                        applianceTelem.StatusTwo = newModeToApply.StatusTwo;
                        break;
                    case EApplianceModes.Eco:
                    case EApplianceModes.Manual:
                        if (applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Boost))
                        {
                            applianceTelem.ApplianceModes = applianceTelem.ApplianceModes & ~EApplianceModes.Boost;
                        }

                        // Eco and Manual replace all flags with the requested mode and take the
                        // requested setpoint.
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes;
                        applianceTelem.ActiveSetPointTemperature = newModeToApply.Temperature;
                        break;
                    case EApplianceModes.FrostProtect:
                        if (applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Boost))
                        {
                            applianceTelem.ApplianceModes = applianceTelem.ApplianceModes & ~EApplianceModes.Boost;
                        }
                        // Frost protection leaves FrostProtect as the only flag.
                        applianceTelem.ApplianceModes = EApplianceModes.FrostProtect;
                        applianceTelem.ActiveSetPointTemperature = newModeToApply.Temperature;
                        break;
                    case EApplianceModes.Away:
                        if (newModeToApply.Status == ApplianceModeStatus.Active)
                        {
                            if (applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Boost))
                            {
                                applianceTelem.ApplianceModes = applianceTelem.ApplianceModes & ~EApplianceModes.Boost;
                            }
                            if (!applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Away))
                            {
                                applianceTelem.ApplianceModes = applianceTelem.ApplianceModes | EApplianceModes.Away;
                            }
                            applianceTelem.ActiveSetPointTemperature = newModeToApply.Temperature;
                            // An active Away sets the current setpoint, the away temperature and
                            // the away date from the request.
                            applianceTelem.AwayTemperature = newModeToApply.Temperature;
                            applianceTelem.AwayDateTime = newModeToApply.Date;
                        }
                        else
                        {
                            // Turning Away off clears only its flag; the setpoint is left as it
                            // was. Modes with no case are left unchanged.
                            if (applianceTelem.ApplianceModes.HasFlag(EApplianceModes.Away))
                            {
                                applianceTelem.ApplianceModes = applianceTelem.ApplianceModes & ~EApplianceModes.Away;
                            }
                        }
                        break;
                }
            }
            // Removing and re-adding moves the edited records to the end of the list; ids not in
            // the cache are unaffected by both steps.
            telemetry.RemoveAll(x => applianceIds.Contains(x.ApplianceId));
            telemetry.AddRange(existingTelem);
            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{hubId}", telemetry);
        }
        catch (Exception exception)
        {
            // On failure the error is only logged, and the edited records are still returned even
            // if the cache write did not happen.
            Logger.LogException(exception, this);
        }

        return existingTelem;
    }

    /// <summary>
    /// Expected state for the hot-water command. For Boost, Normal, Holiday and Standby the
    /// requested mode replaces all flags, with no lock check. Holiday also copies the day count,
    /// and Standby sets the setpoint to zero. Returns the hub's whole cached list.
    /// </summary>
    private async Task<List<ApplianceOverview>> UpdateCacheWithExpectedTelemForChangingHWMode(ApplianceModeSettings newModeToApply, string hubId, List<string> applianceIds)
    {
        var telemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{hubId}")
            .Catch(Observable.Return(new List<ApplianceOverview>()));

        if(telemetry == null)
        {
            telemetry = new List<ApplianceOverview>();
        }
        
        // Only appliances already cached are edited.
        var existingTelem = telemetry.Where(x => applianceIds.Contains(x.ApplianceId)).ToList();
        //Append with new telem
        try
        {
            foreach (var applianceTelem in existingTelem)
            {
                var mode = newModeToApply.ApplianceModes;
                switch (mode)
                {
                    case EApplianceModes.Boost:
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes;
                        break;
                    case EApplianceModes.Normal:
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes;
                        break;
                    case EApplianceModes.Holiday:
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes;
                        applianceTelem.HolidayNumOfDays = newModeToApply.NumberOfDays;
                        break;
                    case EApplianceModes.Standby:
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes;
                        applianceTelem.ActiveSetPointTemperature = (short)0;
                        break;
                }
            }
            // Moves the edited records to the end of the list and stores it back under the hub
            // key.
            telemetry.RemoveAll(x => applianceIds.Contains(x.ApplianceId));
            telemetry.AddRange(existingTelem);
            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{hubId}", telemetry);
        }
        catch (Exception exception)
        {
            Logger.LogException(exception, this);
        }

        return telemetry;
    }

    /// <summary>
    /// Differs from the hot-water version in that Boost and Holiday keep Normal alongside them, so
    /// a Boost request stores Boost|Normal; Normal and Standby replace all flags. Returns the hub's
    /// whole cached list, which SetModeForHeatPumpHWAppliances uses as its expected values.
    /// </summary>
    private async Task<List<ApplianceOverview>> UpdateCacheWithExpectedTelemForChangingHeatPumpHWMode(ApplianceModeSettings newModeToApply, string hubId, List<string> applianceIds)
    {
        var telemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{hubId}")
            .Catch(Observable.Return(new List<ApplianceOverview>()));

        if(telemetry == null)
        {
            telemetry = new List<ApplianceOverview>();
        }
        
        // Only appliances already cached get an expected mode.
        var existingTelem = telemetry.Where(x => applianceIds.Contains(x.ApplianceId)).ToList();
        //Append with new telem
        try
        {
            foreach (var applianceTelem in existingTelem)
            {
                var mode = newModeToApply.ApplianceModes;
                switch (mode)
                {
                    case EApplianceModes.Boost:
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes | EApplianceModes.Normal;
                        break;
                    case EApplianceModes.Normal:
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes;
                        break;
                    case EApplianceModes.Holiday:
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes | EApplianceModes.Normal;
                        applianceTelem.HolidayNumOfDays = newModeToApply.NumberOfDays;
                        break;
                    case EApplianceModes.Standby:
                        applianceTelem.ApplianceModes = newModeToApply.ApplianceModes;
                        applianceTelem.ActiveSetPointTemperature = (short)0;
                        break;
                }
            }

            // Same remove-then-append step as the other helpers; edited records end up last.
            telemetry.RemoveAll(x => applianceIds.Contains(x.ApplianceId));
            telemetry.AddRange(existingTelem);
            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{hubId}", telemetry);
        }
        catch (Exception exception)
        {
            Logger.LogException(exception, this);
        }

        return telemetry;
    }

    /// <summary>
    /// Sets the requested setpoint on every unlocked cached record among the listed ids, and
    /// returns the hub's whole cached list with locked records unchanged.
    /// </summary>
    private async Task<List<ApplianceOverview>> UpdateCacheWithExpectedTelemForChangingTemp(byte newTemperature, string hubId, List<string> applianceIds)
    {
        var telemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{hubId}")
            .Catch(Observable.Return(new List<ApplianceOverview>()));

        if(telemetry == null)
        {
            telemetry = new List<ApplianceOverview>();
        }
        
        // Appliances missing from the cache get no expected record, so the setpoint check compares
        // them with the requested temperature.
        var existingTelem = telemetry.Where(x => applianceIds.Contains(x.ApplianceId)).ToList();

        //Append with new telem
        try
        {
            foreach (var applianceTelem in existingTelem)
            {
                if (!applianceTelem.HasLock)
                {
                    // The byte is widened to short, so any value from 0 to 255 carries over
                    // unchanged.
                    applianceTelem.ActiveSetPointTemperature = (short)newTemperature;
                }
            }
            // Moves the edited records to the end of the list and stores it back.
            telemetry.RemoveAll(x => applianceIds.Contains(x.ApplianceId));
            telemetry.AddRange(existingTelem);
            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{hubId}", telemetry);
        }
        catch (Exception exception)
        {
            Logger.LogException(exception, this);
        }

        return telemetry;
    }

    /// <summary>
    ///     Returns a filtered list of applianceIds, removing any whose telem has a HasLock flag set to true
    /// </summary>
    /// <param name="hubId"></param>
    /// <param name="applianceIds"></param>
    /// <returns></returns>
    private async Task<List<string>> GetApplianceIdsWithoutAnyLock(string hubId, List<string> applianceIds)
    {
        // An exception leaves this empty, and callers then skip the API call as if every appliance
        // were locked.
        var filteredIds = new List<string>();

        try
        {
            var telemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{hubId}")
                .Catch(Observable.Return(new List<ApplianceOverview>()));

            // Guards against a stored null value, which the Catch fallback does not replace.
            if(telemetry == null)
            {
                telemetry = new List<ApplianceOverview>();
            }

            // Keeps the order of applianceIds. An id is dropped only if some cached record for it
            // has HasLock, so ids missing from the cache are still sent. Example: ids [A,B,C],
            // with A locked in the cache and B unlocked, gives [B,C].
            filteredIds = applianceIds.Where(id => !telemetry.Any(x => x.HasLock && x.ApplianceId == id))
                .ToList();
        }
        catch (Exception exception)
        {
            Logger.LogException(exception, this);
        }

        return filteredIds;
    }
    #endregion

#pragma warning disable CS1998
    /// <summary>
    /// Each subclass refreshes its view here. The command methods await it once after the optional
    /// expected-state write, and once after the verified telemetry is stored.
    /// </summary>
    public abstract Task UpdateDisplay();
#pragma warning restore CS1998
}
