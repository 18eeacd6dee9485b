/*
 * Turns ontology objects (whole ontologies, multi-version ontologies and concepts, single concepts
 * and postcoordinated code sets) into SimpleNode trees of named property values. Each public
 * GetNode overload pairs a lazily enumerated iterator of SimplePropertyValue or NodePropertyValue
 * entries with the node's URI, language and source object, plus the ServiceConfig and APIVersion
 * stored at construction. Concept nodes combine structural entries (parents, children, code, class
 * kind, postcoordination axes) with the properties the config lists for the concept's ontology.
 * Multi-valued terms, subclass inclusions and postcoordination scales become nested nodes.
 * ServiceConfig supplies release ids, language lists, historical versions and browser URLs
 * throughout.
 */
using System.Collections.Generic;
using System.Linq;
using OCT.Base;
using OCT.ClaML;
using OCT.ICD11;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using OCT.Versioning;
using static OCT.LinearizationsNS.LinearizationConceptExtensions;
using ICDAPI.Models;
using System;


namespace ICDAPI { 
    /// <summary>
    /// Holds no state beyond the config and API version. Because every property method is an
    /// iterator, the config and ontology are read when a SimpleNode enumerates the values, not when
    /// GetNode is called.
    /// </summary>
    public class ICDServiceSerializer
    {
        ServiceConfig _serviceConfig = null;
        private APIVersion _apiVersion = null;
        /// <summary>
        /// Property names shared by the multi-version ontology and multi-version concept
        /// serializers, so both emit the same keys for the latest release and the listed releases.
        /// </summary>
        private string _latestReleaseStr = "latestRelease";
        private string _releaseStr = "release";
        /// <summary>
        /// Both arguments are stored without checks and passed into every SimpleNode built here.
        /// </summary>
        public ICDServiceSerializer(ServiceConfig config, APIVersion apiVersion)
        {
            _serviceConfig = config;
            _apiVersion = apiVersion;
        }

        public SimpleNode GetNode(IOntology ont, Language lang = null)
        {
            // The property iterator is lazy: its body runs only when SimpleNode enumerates it, so
            // any exception from ont or the config surfaces then, not in this call.
            return new SimpleNode(GetPropertyValues(ont,lang),ont.URI,lang,ont, _serviceConfig, _apiVersion);
        }

        public SimpleNode GetNode((PostcoordinationCodeSetResult, bool) pccrsCombo)
        {
            // The node URI is the linearization URI, the segment /codeinfo/ and the URL-encoded
            // code string, so characters such as '&' or '/' in the code are escaped. The tuple's
            // flag picks the code form here, and the property iterator receives the same flag.
            string nodeUri = pccrsCombo.Item1.PCCS.TheLinearization.URI + "/codeinfo/"+ System.Web.HttpUtility.UrlEncode(pccrsCombo.Item1.PCCS.GetTheCodeString(pccrsCombo.Item2));
            // No language is passed, and the code-set result itself is the source object.
            return new SimpleNode(GetPropertyValues(pccrsCombo,nodeUri), nodeUri , null, pccrsCombo.Item1, _serviceConfig, _apiVersion);
        }

        /// <summary>
        /// Emits, in order: id, code, the optional simplified codes, stemId, and then, for
        /// postcoordinated sets, the stem code and one entry per axis value. The tuple's bool
        /// selects the terminal-stem variants: when true, stemId and stemCode come from
        /// TerminalCodableStem, otherwise from Stem and CodableStem.
        /// </summary>
        IEnumerable<IServicePropertyValue> GetPropertyValues((PostcoordinationCodeSetResult,bool) pccrsCombo, string pcrsUri)
        {

            // A set with no axis values is a plain stem code. Only postcoordinated sets get
            // simplified codes, stemCode and axis entries.
            bool postCoordination = pccrsCombo.Item1.PCCS.AxisToValueIds.Any();

            yield return new SimplePropertyValue("id", pcrsUri);  //uri id

            string code = pccrsCombo.Item1.PCCS.GetTheCodeString(pccrsCombo.Item2);
            yield return new SimplePropertyValue("code", code);
            string simplfiedCode = pccrsCombo.Item1.PCCS.GetSimplifiedCodeString(pccrsCombo.Item2);
            // Computed even when unused; it is only emitted inside the check below.
            string simplifiedStemCode = pccrsCombo.Item1.PCCS.TheLinearization.GetStemCode(simplfiedCode);
            // Simplified forms are emitted only when they differ from the full code, so a
            // simplified string equal to the code adds no extra entries.
            if (postCoordination && simplfiedCode !=code)
            {
                yield return new SimplePropertyValue("simplifiedCode", simplfiedCode);
                yield return new SimplePropertyValue("simplifiedStemCode", simplifiedStemCode);
            }

            if(pccrsCombo.Item2)
            {
                yield return new SimplePropertyValue("stemId", pccrsCombo.Item1.PCCS.TerminalCodableStem.URI);
            }
            else
            {
                yield return new SimplePropertyValue("stemId", pccrsCombo.Item1.PCCS.Stem.URI);
            }

            if (postCoordination)
            {
                // The guard checks CodableStem for null or an empty code even when the flag routes
                // the emitted value to TerminalCodableStem.
                if (pccrsCombo.Item1.PCCS.CodableStem!=null && pccrsCombo.Item1.PCCS.CodableStem.TheCode!="")
                {
                    if (pccrsCombo.Item2)
                    {
                        yield return new SimplePropertyValue("stemCode", pccrsCombo.Item1.PCCS.TerminalCodableStem.TheCode);
                    }
                    else
                    {
                        yield return new SimplePropertyValue("stemCode", pccrsCombo.Item1.PCCS.CodableStem.TheCode);
                    }
                }
                // Each axis key becomes a property name, and every value under it adds one
                // MULTIVALUE entry holding that value's code string. An axis with three values
                // therefore yields three entries under the same name.
                foreach (var axis in pccrsCombo.Item1.PCCS.AxisToValueIds.Keys)
                {
                    foreach (var pcval in pccrsCombo.Item1.PCCS.AxisToValueIds[axis])
                    {
                        if (pcval.AxisToValueIds != null && pcval.AxisToValueIds.Any())
                        {
                            yield return new SimplePropertyValue(axis, pcval.GetTheCodeString(pccrsCombo.Item2), PropertyCardinalities.MULTIVALUE);
                        }
                        else
                        {
                            yield return new SimplePropertyValue(axis, pcval.GetTheCodeString(pccrsCombo.Item2), PropertyCardinalities.MULTIVALUE);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an ontology or linearization summary. Linearizations resolve to their foundation
        /// ontology. Only foundations found in OntToVersionId get release, language and
        /// release-list properties; others still get id, title, date, root children and browser
        /// URL.
        /// </summary>
        IEnumerable<SimplePropertyValue> GetPropertyValues(IOntology ont, Language lang)
        {
            yield return new SimplePropertyValue("id", ont.URI);
            yield return new SimplePropertyValue("title", ont.GetLocalizedLongName(lang), PropertyCardinalities.SINGLEVALUE, lang);

            IOntology foundation;
            if (ont is ILinearization linearization)
            {
                foundation = linearization.TheOntology;
            }
            else
            {
                foundation = ont;
            }

            // Being a key in OntToVersionId is what selects the configured branch. The later
            // OntConfiguration lookups index with the same foundation key.
            bool isICD11 = _serviceConfig.OntToVersionId.ContainsKey(foundation);
            if (isICD11)
            {
                yield return new SimplePropertyValue("releaseId", _serviceConfig.OntToVersionId[foundation]);
            }
            // Uses the fixed yyyy-MM-dd pattern, so month and day are zero-padded to two digits.
            yield return new SimplePropertyValue("releaseDate", ont.Date.ToString("yyyy-MM-dd"));

            if (isICD11)
            {
                if (ont is ILinearization lin)
                {
                    // A language is listed only if the linearization supports it and the config
                    // enables it for the foundation, and the result is sorted by language code.
                    // Prerelease languages below are sorted but not filtered by the config.
                    var availableLanguages = lin.SupportedLanguages
                        .Where(l => _serviceConfig.OntConfiguration[foundation].languages.Contains(l.LanguageCode))
                        .OrderBy(l => l.LanguageCode);
                    foreach (Language language in availableLanguages)
                    {
                        yield return new SimplePropertyValue("availableLanguages", language.LanguageCode, PropertyCardinalities.MULTIVALUE);
                    }
                    foreach (Language language in lin.PrereleaseLanguages.OrderBy(l => l.LanguageCode))
                    {
                        yield return new SimplePropertyValue("prereleaseLanguages", language.LanguageCode, PropertyCardinalities.MULTIVALUE);
                    }
                }
                else
                {
                    // Foundation ontologies list the configured languages in config order, without
                    // sorting.
                    foreach (string languageCode in _serviceConfig.OntConfiguration[foundation].languages)
                    {
                        yield return new SimplePropertyValue("availableLanguages", languageCode, PropertyCardinalities.MULTIVALUE);
                    }
                    // allReleases starts with the unversioned entity URI and then adds one
                    // versioned URI per historical foundation key, skipping the key equal to the
                    // default ICD-11 version identifier.
                    yield return new SimplePropertyValue("allReleases", "http://id.who.int/icd/entity", PropertyCardinalities.MULTIVALUE);
                    foreach (string version in _serviceConfig.HistoricalFoundations.Keys)
                    {
                        if (version != _serviceConfig.DefaultICD11Version.versionIdentifier)
                        {
                            yield return new SimplePropertyValue("allReleases", "http://id.who.int/icd/entity?version=" + version, PropertyCardinalities.MULTIVALUE);
                        }
                    }
                    if (ont is ILinearizableOntology linearizable)
                    {
                        foreach (ILinearization included in linearizable.Linearizations)
                        {
                            yield return new SimplePropertyValue("includedLinearizations", included.URI, PropertyCardinalities.MULTIVALUE);
                        }
                    }
                }
            }

            // Root concepts are linked as children of the ontology node, with their preferred term
            // in lang attached as the link label.
            foreach (IConcept root in ont.RootConcepts)
            {
                yield return new SimplePropertyValue("child", root.URI, PropertyCardinalities.MULTIVALUE, null, root.GetPreferredTerm(lang));
            }

            string browserUrl = _serviceConfig.GetBrowserUrl(lang, ont);

            yield return new SimplePropertyValue("browserUrl", browserUrl);
        }

        /// <summary>
        /// Follows the same lazy pattern as the other overloads, with the multi-version ontology as
        /// the source object.
        /// </summary>
        public SimpleNode GetNode(OCT.Versioning.IMultiVersionOntology mvont, Language lang) {

            return new SimpleNode(GetPropertyValues(mvont, lang), mvont.URI,lang, mvont, _serviceConfig, _apiVersion);
        }

        /// <summary>
        /// Lists the latest release once as SINGLEVALUE and every entry of Versions as MULTIVALUE.
        /// Each release URI is the fixed icd base plus the version's UriPart, and UriPart also
        /// serves as the label.
        /// </summary>
        IEnumerable<SimplePropertyValue> GetPropertyValues(IMultiVersionOntology mvont, Language lang) {

            yield return new SimplePropertyValue("id", mvont.URI);
            yield return new SimplePropertyValue("title", mvont.GetLocalizedTitle(lang), PropertyCardinalities.SINGLEVALUE, lang);
            yield return new SimplePropertyValue(_latestReleaseStr, "http://id.who.int/icd/" + mvont.LatestOntology.UriPart, 
                                                PropertyCardinalities.SINGLEVALUE, null, mvont.LatestOntology.UriPart);
            foreach (var v in mvont.Versions)
            {
                yield return new SimplePropertyValue(_releaseStr,"http://id.who.int/icd/" + v.UriPart, PropertyCardinalities.MULTIVALUE, 
                            null, v.UriPart);
            }
        }


        public SimpleNode GetNode(IMultiVersionConcept mvcon, Language lang) {

            return new SimpleNode(GetPropertyValues(mvcon, lang), mvcon.URI, lang, mvcon, _serviceConfig, _apiVersion);
        }

        /// <summary>
        /// Mirrors the multi-version ontology listing but uses concept URIs directly, both as
        /// values and as labels. The title comes from the latest concept's preferred term.
        /// </summary>
        IEnumerable<SimplePropertyValue> GetPropertyValues(IMultiVersionConcept mvcon, Language lang)
        {

            yield return new SimplePropertyValue("id", mvcon.URI);
            yield return new SimplePropertyValue("title", mvcon.LatestConcept.GetPreferredTerm(lang), PropertyCardinalities.SINGLEVALUE, lang);
            yield return new SimplePropertyValue(_latestReleaseStr, mvcon.LatestConcept.URI,
                                                PropertyCardinalities.SINGLEVALUE, null, mvcon.LatestConcept.URI);
            foreach (var v in mvcon.Versions)
            {
                yield return new SimplePropertyValue(_releaseStr, v.URI, PropertyCardinalities.MULTIVALUE,
                            null, v.URI);
            }
        }

        #region properties of a concept in an ontology

        /// <summary>
        /// conf may be null, in which case the ancestor, descendant and diagnostic criteria entries
        /// are skipped.
        /// </summary>
        public SimpleNode GetNode(IConcept c, Language lang, EntityContentConfiguration conf) {
 
            return new SimpleNode(GetPropertyValues(c,lang,conf), c.URI, lang, c, _serviceConfig, _apiVersion);
        }

        /// <summary>
        /// Linearization-specific properties are published under their plain id rather than
        /// PropertyID. Lookups into the concept still use PropertyID.
        /// </summary>
        string GetPropertyId(IProperty p)
        {
            if (p.IsLinerizationSpecificProperty)
            {
                return p.PlainLinerizationSpecificPropertyId;
            }
            return p.PropertyID;
        }

        /// <summary>
        /// Structural entries come first, followed by one pass over the properties the config lists
        /// for the concept's ontology. Multi-valued literal properties become nested term nodes,
        /// and Title gets a language fallback. Other properties map by type to labels, strings or
        /// referenced-concept labels; types other than LITERAL, STRING and URI_CODE emit nothing.
        /// </summary>
        IEnumerable<IServicePropertyValue> GetPropertyValues(IConcept c, Language lang, EntityContentConfiguration conf) {

            foreach (IServicePropertyValue spv in GetNonPropertyStuff(c,lang, conf)) {
                yield return spv;
            }

            foreach (IProperty p in _serviceConfig.GetProperties(c.TheOntology))
            {
                if (p.PropertyCardinality == PropertyCardinalities.MULTIVALUE && p.GetPropertTypeEnum() == PropertyTypeEnum.LITERAL)
                {
                    // The comparison uses PropertyID, not the plain id returned by GetPropertyId.
                    if (p.PropertyID == "Inclusion")
                    {
                        if (c is ILinearizationConcept lincon)
                        {
                            foreach (var pv in c.GetPropertyValues(p.PropertyID,lang))
                            {
                                yield return GetNodePropertyValueForTerm(c, pv,p,lang);
                            }
                            // On linearization concepts, Inclusion also lists each subclass
                            // inclusion as a nested node after the term values. The continue stops
                            // the generic loop below from emitting the term values a second time.
                            foreach (var lin in lincon.SubclassInclusions)
                            {
                                yield return GetNodePropertyValueForLinearizationInclusion(lin, p, lang);
                            }
                            continue;
                        }
                    }
                    foreach (var pv in c.GetPropertyValues(p.PropertyID, lang))
                    {
                        yield return GetNodePropertyValueForTerm(c,pv, p, lang);
                    }
                    // Skips the single-valued handling below, including the Title and coding-note
                    // steps.
                    continue;
                }

                string pId = GetPropertyId(p);

                if (p.PropertyID=="Title")
                {
                    // A null or empty term in lang falls back to the English term plus a marker
                    // suffix; for example, a concept lacking a French label yields its English
                    // label followed by [No translation available]. If the English term is also
                    // null, concatenation leaves the suffix alone.
                    string val = c.GetPreferredTerm(lang);
                    if (string.IsNullOrEmpty(val))
                    {
                        val = c.GetPreferredTerm(Language.EN) + " [No translation available]";
                    }
                    yield return new SimplePropertyValue(pId, val, p.PropertyCardinality, lang);
                    continue;
                }


                foreach (var pv in c.GetPropertyValues(p.PropertyID,lang)) {
                    if (p.GetPropertTypeEnum() == PropertyTypeEnum.LITERAL)
                    {
                        // Literal values carry lang; plain strings are emitted without a language.
                        yield return new SimplePropertyValue(pId, pv.TermValue.Label, p.PropertyCardinality, lang);
                    } else if (p.GetPropertTypeEnum() == PropertyTypeEnum.STRING)
                    {
                        yield return new SimplePropertyValue(pId, pv.StringValue.TheString, p.PropertyCardinality);
                    } else if (p.GetPropertTypeEnum() == PropertyTypeEnum.URI_CODE)
                    {
                        // Referenced concepts that cannot be found are left out without notice. A
                        // missing label falls back to the English term.
                        IConcept refDentity = c.TheOntology.GetConcept(pv.ConceptValueId);
                        if (refDentity != null) {
                            // Only a null label triggers the fallback; an empty label is emitted
                            // as it is.
                            string lab = refDentity.GetPreferredTerm(lang);

                            if (lab != null)
                            {
                                yield return new SimplePropertyValue(pId, lab, p.PropertyCardinality, lang);
                            } else
                            {
                                yield return new SimplePropertyValue(pId, refDentity.GetPreferredTerm(Language.EN), p.PropertyCardinality, Language.EN);
                            }
                            
                        }
                    }
                }
                // Residual concepts (unspecified or other) also get a coding note computed by the
                // linearization concept. This is checked after every property's values, but it
                // emits only when the plain id is CodingNote.
                if ( c is ILinearizationConcept lc && ( lc.IsResidualUnspecified || lc.IsResidualOther)){
                    if (pId == "CodingNote") {
                        string strval = lc.GetCodingNote(lang);
                        if (strval != null)
                        {
                            yield return new SimplePropertyValue(pId, strval, p.PropertyCardinality, lang);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Emits the structural entries that come before the configured properties: id, parent
        /// links, child links and browser URL, then linearization or ClaML specifics, and finally
        /// the optional entries requested through conf.
        /// </summary>
        IEnumerable<IServicePropertyValue> GetNonPropertyStuff(IConcept c, Language lang, EntityContentConfiguration conf)
        {

            yield return new SimplePropertyValue("id", c.URI);

            // A concept without parents is linked to its ontology node instead. That URI is the
            // icd base plus the ontology's UriPart, and its label is the ontology's short name, so
            // every concept node has at least one parent entry.
            if (c.Parents.Any())
            {
                foreach (IConcept p in c.Parents)
                {
                    yield return new SimplePropertyValue("parent", p.URI, PropertyCardinalities.MULTIVALUE,null,p.GetPreferredTerm(lang));
                }
            }
            else {
                string parentId = "http://id.who.int/icd/" + c.TheOntology.UriPart;
                yield return new SimplePropertyValue("parent", parentId, PropertyCardinalities.MULTIVALUE,null,c.TheOntology.GetLocalizedShortName(lang) );
            }
            foreach (IConcept p in c.Children) {
                yield return new SimplePropertyValue("child", p.URI, PropertyCardinalities.MULTIVALUE, null, p.GetPreferredTerm(lang));
            }

            string browserUrl = _serviceConfig.GetBrowserUrl(lang,c);

            yield return new SimplePropertyValue("browserUrl", browserUrl);

            if (c is ILinearizationConcept linc)
            {
                yield return new SimplePropertyValue("code", linc.TheCode);

                // Residual other and unspecified entries omit source; all others point to the
                // underlying concept's URI.
                if (!linc.IsResidualOther && !linc.IsResidualUnspecified) { 
                   yield return new SimplePropertyValue("source", linc.TheConcept.URI);
                }

                bool isWindow = linc.IsWindowEntity();
                // Window entities report window whatever their class kind. Otherwise the enum name
                // is lower-cased, so ClassKind.category gives category.
                string classKindValue = isWindow ? "window" : linc.TheClassKind.ToString().ToLower();

                yield return new SimplePropertyValue("classKind", classKindValue);

                // Block and range info is limited to non-window categories outside the X and V
                // chapters. The range is also skipped for the DER linearization.
                if (linc.TheClassKind == ClassKind.category && !isWindow && !linc.IsInXChapter() && !linc.IsInVChapter())
                {
                    yield return new SimplePropertyValue("blockId", linc.GroupingId());
                    if (linc.TheLinearization.LinearizationID != "DER")
                    {
                        yield return new SimplePropertyValue("codeRange", linc.GetRangeString());
                    }
                }

                // Each pair from FoundationChildElsewhere becomes a nested node holding the
                // foundation entity and its anchor in this linearization.
                foreach (var tup in linc.FoundationChildElsewhere()) {
                    yield return GetNodePropertyValueForFoundationChildElsewhere(tup.Item1, tup.Item2, lang);
                }

                if (linc is IPostcoordinatableLinearizationConcept pclc)
                {
                    // Allowed axes are emitted first with required set to false, then required
                    // axes with required set to true.
                    foreach (PostcoordinationAxis ax in pclc.GetAllowedAxes())
                    {
                        yield return GetPostcoordinationNodePropertyValue(pclc,ax,false);
                    }
                    foreach (PostcoordinationAxis ax in pclc.GetRequiredAxes())
                    {
                        yield return GetPostcoordinationNodePropertyValue(pclc,ax,true);
                    }
                }
            } else if (c is ClaMLClassItem)
            {
                // ClaML class items use ConceptID as their code.
                yield return new SimplePropertyValue("code", c.ConceptID);
            }

            // node property indicated only for some ontologies
            if (conf != null) { 
                // Ancestors and descendants are listed flat, by URI only and without labels, once
                // for each concept the Distinct methods return.
                if (conf.Include.Contains("ancestor"))
                {
                    foreach (IConcept ax in c.AncestorsDistinct())
                    {
                        yield return new SimplePropertyValue("ancestor", ax.URI, PropertyCardinalities.MULTIVALUE);
                    }
                }
	         	 if (conf.Include.Contains("descendant"))
                {
                    foreach (IConcept ax in c.DescendantsDistinct())
                    {
                        yield return new SimplePropertyValue("descendant", ax.URI, PropertyCardinalities.MULTIVALUE);
                    }
                }

                // Diagnostic criteria are added only when requested and when lang's code is in the
                // configured availability list, which means lang must be non-null here. Only the
                // first stored value is emitted.
                if (conf.Include.Contains("diagnosticCriteria") && _serviceConfig.ICD11Conf.diagnosticCriteriaAvailablityInLanguages.Contains(lang.LanguageCode))
                {
                   IPropertyValue pv = c.GetPropertyValues("DiagnosticCriteria", lang).FirstOrDefault();
                   if (pv != null)
                    {
                        yield return new SimplePropertyValue("diagnosticCriteria", pv.TermValue.Label, PropertyCardinalities.SINGLEVALUE, lang);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the postcoordinationScale entry for one axis as a nested node. Its id is the
        /// concept URI plus /postcoordinationScale/ and the axis's simplified name, and the axis is
        /// the source object.
        /// </summary>
        NodePropertyValue GetPostcoordinationNodePropertyValue(IPostcoordinatableLinearizationConcept pclc,
            PostcoordinationAxis ax, bool required)
        { 
             NodePropertyValue npv = new NodePropertyValue()
             {
                    Property = "postcoordinationScale",
                    PropertyCardinality = PropertyCardinalities.MULTIVALUE
             };
 
             string pscalUri = pclc.URI + "/postcoordinationScale/" + ax.SimplifiedAxisName;
 
             var propertyValues = GetPropertyValues(pclc, ax, required, pscalUri);

             npv.TheNode = new SimpleNode(propertyValues, pscalUri, null, ax, _serviceConfig, _apiVersion);

             return npv;
        }

           /// <summary>
           /// Wraps one term value as a nested node with no URI and no source object, placed under
           /// the property's plain id.
           /// </summary>
           NodePropertyValue GetNodePropertyValueForTerm(IConcept c, IPropertyValue pv, IProperty p, Language lang)
           {

                string pId = GetPropertyId(p);

                NodePropertyValue npv = new NodePropertyValue()
                {
                     PropertyCardinality = p.PropertyCardinality,
                };

                var propertyValues = GetPropertyValuesForTerm(c,pv, lang);

                npv.TheNode = new SimpleNode(propertyValues, null, lang, null, _serviceConfig, _apiVersion);

                npv.Property = pId;

                return npv;
          }

          /// <summary>
          /// Unlike term nodes, the property name here comes from PropertyID rather than from the
          /// plain id.
          /// </summary>
          NodePropertyValue GetNodePropertyValueForLinearizationInclusion(IConcept c, IProperty p, Language lang)
          {
                NodePropertyValue npv = new NodePropertyValue()
                {
                    PropertyCardinality = p.PropertyCardinality,
                };

                var propertyValues = GetPropertyValuesForSubclassInclusions(c, lang);

                npv.TheNode = new SimpleNode(propertyValues, null, lang, null, _serviceConfig, _apiVersion);

                npv.Property = p.PropertyID;

                return npv;
          }

          /// <summary>
          /// Always MULTIVALUE under foundationChildElsewhere, so several pairs collect under one
          /// name.
          /// </summary>
          IServicePropertyValue GetNodePropertyValueForFoundationChildElsewhere(ILinearizableConcept destinationEntity,
                               ILinearizationConcept linearizationAnchor, Language lang)
          {
                NodePropertyValue npv = new NodePropertyValue()
                {
                    PropertyCardinality = PropertyCardinalities.MULTIVALUE,
                };

                var propertyValues = GetPropertyValuesForFoundationChildrenElsewhere(destinationEntity,linearizationAnchor,lang);

                npv.TheNode = new SimpleNode(propertyValues, null, lang, null, _serviceConfig, _apiVersion);

                npv.Property = "foundationChildElsewhere";

                return npv;
          }


          IEnumerable<IServicePropertyValue> GetPropertyValuesForFoundationChildrenElsewhere(
              ILinearizableConcept destinationEntity, ILinearizationConcept linearizationAnchor, Language lang)
          {
              // foundationReference holds the destination's ConceptID, while
              // linearizationReference holds the anchor's full URI.
              yield return new SimplePropertyValue("label", destinationEntity.GetPreferredTerm(lang), PropertyCardinalities.SINGLEVALUE, lang);
              yield return new SimplePropertyValue("foundationReference", destinationEntity.ConceptID);
              yield return new SimplePropertyValue("linearizationReference", linearizationAnchor.URI);
          }

          IEnumerable<IServicePropertyValue> GetPropertyValuesForTerm(IConcept c, IPropertyValue pv, Language lang)
         {

               yield return new SimplePropertyValue("label", pv.TermValue.Label, PropertyCardinalities.SINGLEVALUE, lang);

               // Whitespace-only reference ids count as absent.
               if (!string.IsNullOrWhiteSpace(pv.TermValue.ReferencedEntityId)) { 
                
                  yield return new SimplePropertyValue("foundationReference", pv.TermValue.ReferencedEntityId);

                  if (c is ILinearizationConcept lc) {
                       // The referenced entity is resolved within the concept's own linearization.
                       // If it resolves to null there, only foundationReference is given.
                       var refEnt = pv.TermValue.GetReferencedEntity(lc.TheLinearization);
                       if (refEnt != null) { 
                          yield return new SimplePropertyValue("linearizationReference",refEnt.URI);
                       }
                   }    
               }

               if (pv.TermValue.Deprecated)
               {
                    yield return new SimplePropertyValue("deprecated", true);
               }
               // When the term value belongs to a concept other than c, that concept's id is added
               // as a further foundationReference. A term with both a referenced entity and a
               // different owner therefore yields two foundationReference entries.
               if (pv.TheConceptId != c.ConceptID)
               {
                   yield return new SimplePropertyValue("foundationReference", pv.TheConceptId);
               }

         }

         /// <summary>
         /// Subclass inclusions expose only a label and the foundation id; no linearization
         /// reference is resolved.
         /// </summary>
         IEnumerable<IServicePropertyValue> GetPropertyValuesForSubclassInclusions(IConcept c, Language lang)
         {
               yield return new SimplePropertyValue("label", c.GetPreferredTerm(lang), PropertyCardinalities.SINGLEVALUE, lang);
               yield return new SimplePropertyValue("foundationReference", c.ConceptID);
         }

       /// <summary>
       /// Emits the scale node's fields: id, axis schema URI, whether the axis is required, whether
       /// it allows several values, and the scale entities.
       /// </summary>
       IEnumerable<SimplePropertyValue> GetPropertyValues(IPostcoordinatableLinearizationConcept pclc,
            PostcoordinationAxis pcAxis, bool required, string nodeId)
       {
             yield return new SimplePropertyValue("id", nodeId);

             yield return new SimplePropertyValue("axisName",
                   "http://id.who.int/icd/schema/" + pcAxis.SimplifiedAxisName);

             // Lower-cased, so the value is true or false. allowMultipleValues below keeps the
             // bool.ToString() casing, True or False.
             yield return new SimplePropertyValue("requiredPostcoordination", 
                   required.ToString().ToLower());

             yield return new SimplePropertyValue("allowMultipleValues", pcAxis.AllowMultipleValues.ToString());

             // Scale entities are filtered to this concept's linearization id and reported by
             // their URI in the hosting linearization, one MULTIVALUE entry each.
             var uris = pclc.GetPostcoordinationScale(pcAxis).GetLinearizationScaleEntities(pclc.TheLinearization.LinearizationID)
                    .Select(e => e.EntityInHostingLinearization.URI);
             foreach (var v in uris) {
                  yield return new SimplePropertyValue("scaleEntity", v, PropertyCardinalities.MULTIVALUE);
             }
        }

        #endregion

    }

}
