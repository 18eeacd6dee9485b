/*
 * Connects the desktop configuration, the local database provider and one death certificate entity
 * to the IDCComponentDependency interface used by the certificate component. The code lookups
 * build a post-coordination code set from the configured MMS object and return its code, URI or
 * localized label. Empty or null input, an error result and any exception all come back as an
 * empty string. OnSaving changes the shared entity and provider in place and then persists them.
 * Preprocess and Process run matching or engine compilation on a converted copy and write the
 * results back into the instance passed in.
 */
using DCComponent;
using DorisConfig;
using System;
using System.Threading.Tasks;

namespace DorisDesktop.Components;

public class DCComponentDependency : IDCComponentDependency
{
    /// <summary>
    /// Set only by the constructor and never reassigned, so every call on this object works against
    /// the same configuration, provider and entity.
    /// </summary>
    private IDorisConfig TheDorisConfig;
    private DorisLocalDb.DbDeathCertificateProvider DbDCProvider;
    private DorisLocalDb.DeathCertificateEntity TheDeathCertificateEntity;


    public DCComponentDependency(IDorisConfig dorisConfig, DorisLocalDb.DbDeathCertificateProvider dbDeathCertificateProvider, DorisLocalDb.DeathCertificateEntity deathCertificateEntity)
    {
        TheDorisConfig = dorisConfig;
        DbDCProvider = dbDeathCertificateProvider;
        TheDeathCertificateEntity = deathCertificateEntity;
    }
    /// <summary>
    /// Read from the configuration on each access, so a later language change in the configuration
    /// shows up without rebuilding this object.
    /// </summary>
    public string LanguageCode
    {
        get
        {
            return TheDorisConfig.TheLanguage.LanguageCode;
        }
    }

    public async Task<string> GetCodeFromURI(string uri)
    {
        if (string.IsNullOrEmpty(uri))
            return "";

        try
        {
            // The MMS object is cast to ILinearization; if the cast fails, the exception is caught
            // below and the method returns an empty string.
            var pccsRes = OCT.PostCoordination.PostcoordinationCodeSet.CreateFromLinUri((OCT.LinearizationsNS.ILinearization)TheDorisConfig.MMS, uri, true);
            if (pccsRes.Error)
                return "";

            return pccsRes.PCCS.GetTheCodeString();
        }
        catch (Exception ex)
        {
            return "";
        }
    }

    public async Task<string> GetLinearizationURIFromCode(string code)
    {
        if (string.IsNullOrEmpty(code))
            return "";

        try
        { 
            var pccsRes = OCT.PostCoordination.PostcoordinationCodeSet.CreateFromCode((OCT.LinearizationsNS.ILinearization) TheDorisConfig.MMS, code, true);

            // Error is checked before PCCS is read, so PCCS is used only on a successful result.
            if (pccsRes.Error)
                return "";

            return pccsRes.PCCS.GetTheURIString();
        }
        catch (Exception ex)
        {
            return "";
        }
    }

    public async Task<string> GetTitleFromCode(string code)
    {
        // Only null returns early here; an empty code still reaches CreateFromCode and yields an
        // empty string only through its error flag or an exception.
        if (null == code)
            return "";

        try
        {
            var pccsRes = OCT.PostCoordination.PostcoordinationCodeSet.CreateFromCode((OCT.LinearizationsNS.ILinearization) TheDorisConfig.MMS, code, true);

            if (pccsRes.Error)
                return "";

            // The label is produced for the configured language object rather than for a code
            // string.
            return pccsRes.PCCS.GetLabel(TheDorisConfig.TheLanguage);
        }
        catch (Exception ex)
        {
            return "";
        }
    }
    public string GetTranslation(string key, string languageCode)
    {
        return TheDorisConfig.TheLanguageResource.GetText(key, LanguageCode);
    }

    public async Task OnSaving()
    {
        // A certificate already marked Processed is set back to Preprocessed, so its status no
        // longer reports results computed before this edit.
        if (DbDCProvider.ProcessingStatus == DorisLocalDb.ProcessingStatusEnum.Processed)
        {
            DbDCProvider.ProcessingStatus = DorisLocalDb.ProcessingStatusEnum.Preprocessed;
        }
        TheDeathCertificateEntity.SetTextMatchHasIssuesField();

        TheDeathCertificateEntity.Edited = true;


        // ContainsCodedData is only ever raised here, never cleared, so it stays true on later
        // saves even after all of codes A through E are emptied.
        if (!DbDCProvider.ContainsCodedData)
        {
            if (!String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathCodeA) ||
                !String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathCodeB) ||
                !String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathCodeC) ||
                !String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathCodeD) || !String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathCodeE))
                DbDCProvider.ContainsCodedData = true;
        }

        // EntryEdited registers the entity with the provider before SaveChangesAsync writes it
        // out.
        DbDCProvider.EntryEdited(TheDeathCertificateEntity);
        await DbDCProvider.SaveChangesAsync();
    }

    public void Preprocess(DorisRuleEngine.DeathCertificate.Standard.DeathCertificateFlat entity)
    {
        // Matching runs on the converted copy, and entity changes only through
        // UpdateProcessedPart1andPart2.
        var dcs = DorisRuleEngine.DeathCertificate.Standard.DeathCertificateFlat.FromDeathCertificateFlat(entity, TheDorisConfig.TheDorisEngine.EngineSupport);
        TheDorisConfig.TextToCodeConverter.AddCodeUsingTextualFields(dcs, TheDorisConfig.TheLanguage, TheDorisConfig.UseFreePostcoordinationMatch);

        // Update the current ones
        entity.UpdateProcessedPart1andPart2(dcs);
    }

    /// <summary>
    /// Compiles a converted copy afresh, then writes the computed values back into dcf.
    /// </summary>
    public void Process(DorisRuleEngine.DeathCertificate.Standard.DeathCertificateFlat dcf)
    {
        var dcs = DorisRuleEngine.DeathCertificate.Standard.DeathCertificateFlat.FromDeathCertificateFlat(dcf, TheDorisConfig.TheDorisEngine.EngineSupport);
        TheDorisConfig.TheDorisEngine.Compile(dcs);
        dcf.UpdateComputedDorisValues(dcs);
    }
}
