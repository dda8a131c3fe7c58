/*
 * Migrates the licenses of a dongle whose serial number starts with "2-" to a dongle whose serial
 * number starts with "3-" through rounds of exchange with the licensing gateway. Dongle2ToDongle3
 * checks both containers and then calls PerformMigrationStep up to four times with the dongle firm
 * codes from Constants.FirmCodesDongle. It stops as soon as a step reports that no container
 * updates were returned. Each step reads a remote context buffer from both containers, sends both
 * buffers to the gateway, and writes the returned update buffers to the matching container in
 * OrderIndex order. After a finished round, the name of the old dongle moves to the new one and
 * the old name is cleared. Errors come back as CallResult values, and exceptions thrown inside a
 * step are caught by Dongle2ToDongle3.
 */
using torneTec.SessionManager.Licensing.Gateway;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// Methods for dongle migration.
    /// </summary>
    public static class DongleMigration
    {
        /// <summary>
        /// Performs the migration from the old dongle to the new dongle. 
        /// </summary>
        /// <param name="dongle2">The dongle 2 container.</param>
        /// <param name="dongle3">The dongle 3 container.</param>
        /// <param name="firmCodes">The firmcodes to include in the remote context buffers.</param>
        /// <param name="migrationFinished">Set to true if no further container updates are required.</param>
        /// <returns>A call result object.</returns>
        private static CallResult PerformMigrationStep(CmContainer dongle2, CmContainer dongle3, uint[] firmCodes, out bool migrationFinished)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method " +
                        "tornetec.SessionManager.Licensing.DongleMigration.PerformMigrationStep: Start.");

            SessionManagerLogging.WriteInfoLogEntry("Specified container: " +
                    "'dongle2'=" + ((dongle2 == null) ? "<null>" : dongle2.SerialNumber) + ", " +
                    "'dongle3'=" + ((dongle3 == null) ? "<null>" : dongle3.SerialNumber));

            // Set before any check so that every early return reports the migration as unfinished.
            migrationFinished = false;

            #region Perform checks

            // The same checks as in Dongle2ToDongle3, so a step also rejects wrong containers when
            // called on its own; for example, a dongle with serial "3-123" passed as dongle2 fails
            // here with ClientError. The first failing check decides the message.
            if (dongle2.Type != CmContainerType.Dongle || 
                dongle2.SerialNumber.StartsWith("2-") == false)            
            {
                SessionManagerLogging.WriteErrorLogEntry("The specified parameter 'dongle2' does not represent " +
                    "a container with the serial number '2-x'.");

                return new CallResult(CallResultType.ClientError, "The specified parameter 'dongle2' does not " +
                    "represent a container with the serial number '2-x'.");
            }
            else if (dongle3.Type != CmContainerType.Dongle || 
                dongle3.SerialNumber.StartsWith("3-") == false)
            {
                SessionManagerLogging.WriteErrorLogEntry("The specified parameter 'dongle3' does not represent " +
                    "a container with the serial number '3-x'.");

                return new CallResult(CallResultType.ClientError, "The specified parameter 'dongle3' does not " +
                    "represent a container with the serial number '3-x'.");
            }

            #endregion

            #region Get context buffers

            // Get context buffer of dongle2.
            string context2;
            // Both containers are read with the same firm code list, so the gateway receives
            // buffers that cover the same firm codes.
            CallResult callResult = dongle2.GetRemoteContextBuffer(firmCodes, out context2);
            if (callResult.Type != CallResultType.Ok)
            {
                SessionManagerLogging.WriteErrorLogEntry("An error occurred while " +
                    "trying to get a remote context buffer of the container '" + dongle2.SerialNumber + "'.");

                // The container's own result is passed on unchanged, so the caller sees the
                // original error type.
                return callResult;
            }

            // Get context buffer of dongle3.
            string context3;
            callResult = dongle3.GetRemoteContextBuffer(firmCodes, out context3);
            if (callResult.Type != CallResultType.Ok)
            {
                SessionManagerLogging.WriteErrorLogEntry("An error occurred while " +
                    "trying to get a remote context buffer of the container '" + dongle3.SerialNumber + "'.");

                // Nothing has been written to either dongle yet, so a failure here leaves both
                // unchanged.
                return callResult;
            }

            #endregion

            #region Get update information
            // Send both remote context buffers (old dongle and new dongle) to the licensing web gateway.
            JsonCall licensingGatewayJsonCall = new JsonCall();
            JsonPerformDongleMigration jsonPerformDongleMigration;
            // The old dongle's buffer goes first and the new dongle's buffer second.
            callResult = licensingGatewayJsonCall.PerformDongleMigrationStep(
                        context2,
                        context3,
                        out jsonPerformDongleMigration);

            if (callResult.Type != CallResultType.Ok)
            {
                SessionManagerLogging.WriteErrorLogEntry("An error occurred while " +
                    "trying to get update information/instructions for the dongles.");

                return callResult;
            }

            // A null or empty update list means the gateway has nothing more to apply; for
            // example, Count 0 makes this true, the loop is skipped and the step returns Ok.
            migrationFinished = jsonPerformDongleMigration.Result.ContainerUpdates == null || jsonPerformDongleMigration.Result.ContainerUpdates.Count == 0;

            if (migrationFinished == false)
            {
                // Now loop through the list of returned container updates and update the dongles.
                List<JsonPerformDongleMigration.ContainerUpdate> sortedUpdates = jsonPerformDongleMigration.Result.ContainerUpdates.OrderBy(x => x.OrderIndex).ToList();
                // Updates are applied by ascending OrderIndex, so indexes 2, 0, 1 run as 0, 1, 2;
                // OrderBy is stable, so equal indexes keep the gateway's order.
                foreach (JsonPerformDongleMigration.ContainerUpdate containerUpdate in sortedUpdates)
                {
                    CmContainer wantedDongle = null;
                    // The serial match is an exact culture-invariant comparison, which is
                    // case-sensitive.
                    if (String.Equals(containerUpdate.SerialNo, dongle2.SerialNumber, StringComparison.InvariantCulture))
                    {
                        wantedDongle = dongle2;
                    }
                    else if (String.Equals(containerUpdate.SerialNo, dongle3.SerialNumber, StringComparison.InvariantCulture))
                    {
                        wantedDongle = dongle3;
                    }

                    // An update whose serial names neither dongle is skipped without an error.
                    if (wantedDongle != null)
                    {
                        SessionManagerLogging.WriteInfoLogEntry("Method " +
                                "tornetec.SessionManager.Licensing.DongleMigration.PerformMigrationStep: Update of dongle '" + 
                                wantedDongle.SerialNumber + "': Start.");

                        if (containerUpdate.UpdateContext != null)
                        {
                            // The first failing write ends the step, and updates already written
                            // in this round stay on the dongles.
                            callResult = wantedDongle.SetRemoteUpdateBuffer(containerUpdate.UpdateContext);
                            if (callResult.Type != CallResultType.Ok)
                            {
                                SessionManagerLogging.WriteErrorLogEntry("An error occurred while " +
                                    "trying to update the dongle '" + wantedDongle.SerialNumber + "'.");
                                return callResult;
                            }
                        }
                        else
                        {
                            SessionManagerLogging.WriteErrorLogEntry("Unexpected value for property " +
                                "ContainerUpdate.UpdateContext. The property is null. No update context available.");

                            // A missing update context is reported as a response format error, and
                            // the remaining updates of this round are not applied.
                            return new CallResult(CallResultType.ResponseFormatError, "An error occurred while " +
                                    "trying to update the dongle '" + wantedDongle.SerialNumber + "'.");
                        }

                        SessionManagerLogging.WriteInfoLogEntry("Method " +
                                "tornetec.SessionManager.Licensing.DongleMigration.PerformMigrationStep: Update of dongle '" +
                                wantedDongle.SerialNumber + "': End.");
                    }
                }
            }

            SessionManagerLogging.WriteInfoLogEntry("Method " +
                "tornetec.SessionManager.Licensing.DongleMigration.PerformMigrationStep: End.");

            #endregion

            // Ok is also returned after updates were written; the caller uses migrationFinished to
            // decide whether another round is needed.
            return new CallResult(CallResultType.Ok);
        }

        /// <summary>
        /// Returns Ok only when a round reports no further updates within four rounds; renaming
        /// errors after that do not change the result.
        /// </summary>
        internal static CallResult Dongle2ToDongle3(CmContainer dongle2, CmContainer dongle3)
        {
            try
            {
                SessionManagerLogging.WriteInfoLogEntry("Method " +
                    "tornetec.SessionManager.Licensing.DongleMigration.Dongle2ToDongle3: Start.");
            
                SessionManagerLogging.WriteInfoLogEntry("Specified container: " +
                    "'dongle2'=" + dongle2.SerialNumber + ", " +
                    "'dongle3'=" + dongle3.SerialNumber);
            
                #region Check if dongle2/dongle3 do exist
            
                // The containers are checked before any gateway call, so a wrong pairing never
                // reaches the gateway.
                if (dongle2.Type != CmContainerType.Dongle || 
                    dongle2.SerialNumber.StartsWith("2-") == false)            
                {
                    SessionManagerLogging.WriteErrorLogEntry("The specified parameter 'dongle2' does not represent " +
                        "a container with the serial number '2-x'.");

                    return new CallResult(CallResultType.ClientError, "The specified parameter 'dongle2' does not " +
                        "represent a container with the serial number '2-x'.");
                }
                else if (dongle3.Type != CmContainerType.Dongle || 
                    dongle3.SerialNumber.StartsWith("3-") == false)
                {
                    SessionManagerLogging.WriteErrorLogEntry("The specified parameter 'dongle3' does not represent " +
                        "a container with the serial number '3-x'.");

                    return new CallResult(CallResultType.ClientError, "The specified parameter 'dongle3' does not " +
                        "represent a container with the serial number '3-x'.");
                }
            
                #endregion

                // Perform migration steps for all dongle firmcodes
                uint[] firmCodes = Constants.FirmCodesDongle.ToArray();
                // Starts false so the loop below runs at least one step.
                bool isMigrationFinished = false;

                // Perform at most 4 migration steps, so that we do not accidently overlook an error and call it too often
                // until the finished state is reached. 
                for(int i = 0; i <= 3 && isMigrationFinished == false; ++i)
                {
                    // The loop condition i <= 3 allows four rounds at most; for example, if rounds
                    // one and two return updates and round three returns none, the loop ends after
                    // three calls with isMigrationFinished true.
                    CallResult callResult = PerformMigrationStep(dongle2, dongle3, firmCodes, out isMigrationFinished);
                    if (callResult.Type != CallResultType.Ok)
                    {
                        SessionManagerLogging.WriteErrorLogEntry("Method " +
                            "tornetec.SessionManager.Licensing.DongleMigration.Dongle2ToDongle3: An error occurred while " +
                            "trying to perform a step for a dongle migration.");

                        // A failing round stops the migration, and updates written in earlier
                        // rounds stay on the dongles.
                        return callResult;
                    }
                }
            
                #region Set name property
                // Only a round that returned no updates leads to the renaming. If all four rounds
                // still returned updates, the migration is unfinished and the names stay.
                if (isMigrationFinished)
                {
                    // The new dongle takes over the old name before the old one is cleared; both
                    // calls are attempted whatever the first one returns.
                    CallResult callResult = dongle3.SetName(dongle2.Name);
                    if(callResult.Type != CallResultType.Ok)
                    {
                        SessionManagerLogging.WriteErrorLogEntry("Method " +
                            "tornetec.SessionManager.Licensing.DongleMigration.Dongle2ToDongle3: An error occurred while " +
                            "trying to set the name of the dongle '" + dongle3.SerialNumber + "'. This error will be ignored " +
                            "because all other steps of the migration succeeded.");
                    }

                    // The old dongle's name is cleared by setting it to an empty string.
                    callResult = dongle2.SetName(string.Empty);
                    if (callResult.Type != CallResultType.Ok)
                    {
                        SessionManagerLogging.WriteErrorLogEntry("Method " +
                            "tornetec.SessionManager.Licensing.DongleMigration.Dongle2ToDongle3: An error occurred while " +
                            "trying to set the name of the dongle '" + dongle2.SerialNumber + "'. This error will be ignored " +
                            "because all other steps of the migration succeeded.");
                    }
                }
                else
                {
                    // Reached only when all four rounds still returned updates, so updates were
                    // applied but the names stay as they were.
                    return new CallResult(CallResultType.ClientError, "The migration of dongle '" + dongle2.SerialNumber +
                        "' to dongle '" + dongle3.SerialNumber + "' is not finished after four steps.");
                }
                #endregion

                SessionManagerLogging.WriteInfoLogEntry("Method " +
                    "tornetec.SessionManager.Licensing.DongleMigration.Dongle2ToDongle3: End.");

                return new CallResult(CallResultType.Ok);
            }
            catch (Exception exception)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method " +
                    "tornetec.SessionManager.Licensing.DongleMigration.Dongle2ToDongle3.", exception);

                // Any exception from a step or a container call ends up here and is returned as a
                // ClientError that carries the exception.
                return new CallResult(CallResultType.ClientError, "An error occurred while " +
                    "trying to migrate dongle '" + dongle2.SerialNumber + "' to dongle '" + dongle3.SerialNumber + "'.",
                    exception);
            }
        }
    }
}
