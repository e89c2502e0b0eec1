namespace Welritec.SCMS.Apps.Model
{
    public enum JobStatus : byte { None, Started, Completed, Failed, Logout }

    public enum Gender { Unknown, Male, Female }

    public enum PartyAffiliations : byte { Unknown = 0, Pro = 1, Against = 3 }

    public enum PartyAffiliationLevels : byte { Unknown, Member }

    public enum GeolocationTypes { NationalConstituency, ProvincialConstituency }

    /// <summary>
    /// Declared in wizard order: the login wizard steps by adding or subtracting 1.
    /// </summary>
    public enum LoginWizardStage { PhoneVerification, PinVerification, UserName, Constituency }
}
