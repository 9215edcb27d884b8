/*
 * Two NUnit tests that fill a license model, derive its access token from four of its fields, then
 * send the "register" action to the license REST service for the "Prod" service name and print the
 * reply. The first test uses CallRestServiceEor with a Developer license and the second uses
 * CallRestServiceEwr with an Ewr license. Neither test asserts anything, so each passes unless the
 * call throws.
 */
using System;
using PelbeRo.Classes;
using NUnit.Framework;

namespace Lantalio.Library.Tests.ManualTests;

public class RegisterLicenseTest
{
    /// <summary>
    /// Service name passed as the last argument of both REST calls; both tests use only this value.
    /// </summary>
    private const string LicenseServiceProd = "Prod";
    private const string ActionRegister = "register";
    private const string ActionReRegister = "reregister";
    private const string ActionUnregister = "unregister";
    private const string LicenseTypeDeveloper = "Developer";
    private const string LicenseTypeReader = "Reader";
    private const string LicenseTypeEwr = "Ewr";


    [Test]
    public void RegisterEorLicenseTest()
    {
        const string customerNumber = "<customer-number>";
        const string customerPin = "<customer-pin>";
        const string computerName = "WORKSTATION01";
        const string currentUser = "testuser";
        const string licenseType = LicenseTypeDeveloper;
        const string userEmail = "testuser@mail.example";

        // AccessToken starts as null here because it can only be computed once the model's other
        // fields are set.
        var licenseModel = new LantalioLicenseModel
        {
            CustomerNumber = customerNumber,
            CustomerPin = customerPin,
            ComputerName = computerName,
            CurrentUser = currentUser,
            LicenseType = licenseType,
            UserEmail = userEmail,
            AcceptsEmail = false,
            AccessToken = null,
            LicenseKey = "",
            LicenseVersion = "6.6.3.4"
        };
        // The hash takes customer number, PIN, current user and license version in that order, so
        // changing any of those four fields after this line leaves the token out of step with the
        // model.
        licenseModel.AccessToken = LantalioLicenseUtil.BuildAccessTokenHash(licenseModel.CustomerNumber, licenseModel.CustomerPin, licenseModel.CurrentUser, licenseModel.LicenseVersion);

        var result = LantalioLicenseUtil.CallRestServiceEor(ActionRegister, licenseModel, LicenseServiceProd);

        // The result is only printed, so it has to be checked by reading the test output.
        Console.WriteLine(result);
    }

    [Test]
    public void RegisterEwrLicenseTest()
    {
        const string customerNumber = "<customer-number>";
        const string customerPin = "<customer-pin>";
        const string computerName = "SQLSERVER01";
        const string currentUser = "currentUser";
        const string licenseType = LicenseTypeEwr;
        const string userEmail = "userEmail";

        const string licenseVersion = "6.6.0.0";

        var licenseModel = new LantalioLicenseModel
        {
            AcceptsEmail = false,
            AccessToken = null,
            ComputerName = computerName,
            CurrentUser = currentUser,
            CustomerNumber = customerNumber,
            CustomerPin = customerPin,
            LicenseKey = "",
            LicenseType = licenseType,
            UserEmail = userEmail,
            LicenseVersion = licenseVersion
        };
        licenseModel.AccessToken = LantalioLicenseUtil.BuildAccessTokenHash(licenseModel.CustomerNumber, licenseModel.CustomerPin, licenseModel.CurrentUser, licenseModel.LicenseVersion);

        const string action = ActionRegister;

        var result = LantalioLicenseUtil.CallRestServiceEwr(action, licenseModel, LicenseServiceProd);

        Console.WriteLine(result);
    }
}
