/*
 * Extension methods that turn ICD concepts, postcoordinated code sets and their property values
 * into FHIR Parameters shaped like a lookup result. The two AsParameters overloads build the
 * top-level name, version and display entries. They then append nested "property" and
 * "designation" parameters made by the smaller helpers AsProperty, AsDesignation,
 * AsParameterComponent and AddPCCS. The code system and the property list come from the
 * ICDAPIResourceService passed in. Each property is a parameter whose parts are named code and
 * value, plus subproperty parts for richer entries.
 */
using System;
using System.Collections.Generic;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;
using Hl7.Fhir.Serialization;
using OCT.Base;
using OCT.LinearizationsNS;
using OCT.ICD11;
using OCT.PostCoordination;
using System.Xml.Serialization;
using System.Text.Json.Serialization;

namespace ICDAPI.Fhir
{
    public static class OCTFhirExtension
    {
        /// <summary>
        /// Builds the entry for one concept in a fixed order. First come name, version and display,
        /// then an id property and one property per parent and per child. Linearization concepts
        /// add code and parent-code, and postcoordinatable ones add one scale property per scale.
        /// Last come the values of every configured property, each as a designation or a property.
        /// The version comes from the ICD-11 code system matched to the concept's ontology.
        /// </summary>
        public static Parameters AsParameters(this IConcept entity, Language lang, ICDAPIResourceService resService)
        {
            IEnumerable<IProperty> allProperties = resService.ServiceConfigInstance.GetProperties(entity.TheOntology);
            CodeSystem codeSystem = resService.ApiCodeSystemsInstance.GetICD11CodeSystemFromOnt(entity.TheOntology);

            Parameters p = new Parameters();

            p.Add("name", new FhirString(entity.TheOntology.GetLocalizedLongName(lang)));
            p.Add("version", new FhirString(codeSystem.Version));
            p.Add("display", new FhirString(entity.GetPreferredTerm(lang)));

            // The id property uses the same helper as parents and children, so its value is the
            // concept's own URI, without minor version for linearization concepts.
            p.Add("property", AsProperty(entity, "id"));

            foreach (var parent in entity.Parents)
            {
                p.Add("property", AsProperty(parent, "parent"));
            }

            foreach(var child in entity.Children)
            {
                p.Add("property", AsProperty(child, "child"));
            }

            ILinearizationConcept? lcEntity = entity as ILinearizationConcept;
            if(lcEntity!=null)
            {
                // Parameters.Add with a list of name/value tuples creates one parameter whose
                // parts are those tuples, here code "code" and the concept's own code.
                List<Tuple<string, Base>> codeProperty = new List<Tuple<string, Base>>();
                codeProperty.Add(new Tuple<string, Base>("code", new Code("code")));
                codeProperty.Add(new Tuple<string, Base>("value", new Code(lcEntity.TheCode)));
                p.Add("property", codeProperty);

                List<Tuple<string, Base>> parentCodeProperty = new List<Tuple<string, Base>>();
                parentCodeProperty.Add(new Tuple<string, Base>("code", new Code("parent-code")));
                // parent-code is always emitted: when there is no parent, or the parent's code is
                // empty, its value is an empty Code rather than a missing part.
                if(lcEntity.Parent==null || lcEntity.Parent.TheCode =="")
                {
                    parentCodeProperty.Add(new Tuple<string, Base>("value", new Code("")));
                }
                else
                {
                    parentCodeProperty.Add(new Tuple<string, Base>("value", new Code(lcEntity.Parent.TheCode)));
                }
                
                p.Add("property", parentCodeProperty);

                //A.5.3 Scales for post-coordination
                IPostcoordinatableLinearizationConcept? pclc = lcEntity as IPostcoordinatableLinearizationConcept;
                if(pclc!=null)
                {

                   foreach(var pcs in pclc.GetAllPostcoordinationScales())
                   {
                      // Scale parameters are built as full components and added to Parameter
                      // directly, since each carries nested subproperty parts that the tuple form
                      // cannot express.
                      p.Parameter.Add(pcs.AsParameterComponent(pclc));
                   }

                }
                
            }



            foreach (var aProperty in allProperties)
            {
                // Properties listed in _designationProperties become designations carrying
                // language and use; all others become property entries. Values are fetched with
                // the requested language, and a property with no values adds nothing.
                if(_designationProperties.Contains(aProperty.PropertyID))
                {
                    foreach (var pv in entity.GetPropertyValues(aProperty.PropertyID, lang))
                    {
                        p.Add("designation", pv.AsDesignation(codeSystem.Url));
                    }

                }
                else
                {
                    foreach (var pv in entity.GetPropertyValues(aProperty.PropertyID, lang))
                    {
                        p.Add("property", pv.AsProperty(aProperty));
                    }
                }

            }

            return p;
        }

        /// <summary>
        /// Builds the entry for a postcoordinated code set. It starts with name, version and
        /// display as for a concept, then an id and a code property and one stem property. Last
        /// comes one postcoordinationValues property per axis, added by AddPCCS.
        /// </summary>
        public static Parameters AsParameters(this PostcoordinationCodeSet pccs, Language lang, ICDAPIResourceService resService)
        {
            Parameters p = new Parameters();

            var codeSystem = resService.ApiCodeSystemsInstance.GetICD11CodeSystemFromOnt(pccs.TheOntology);

            p.Add("name", new FhirString(pccs.TheOntology.GetLocalizedLongName(lang)));
            p.Add("version", new FhirString(codeSystem.Version));
            p.Add("display", new FhirString(pccs.GetLabel(lang, true)));

            //ID is the URI without the releaseId in it
            List<Tuple<string, Base>> idProperty = new List<Tuple<string, Base>>();
            idProperty.Add(new Tuple<string, Base>("code", new Code("id")));
            idProperty.Add(new Tuple<string, Base>("value", new FhirString(pccs.GetTheURIString(true,false).LinURIWithReleaseIdToLinURIWithoutReleaseId())));
            p.Add("property", idProperty);

            List<Tuple<string, Base>> codeProperty = new List<Tuple<string, Base>>();
            codeProperty.Add(new Tuple<string, Base>("code", new Code("code")));
            codeProperty.Add(new Tuple<string, Base>("value", new Code(pccs.GetTheCodeString(true))));
            p.Add("property", codeProperty);

            //Stem representation
            Parameters.ParameterComponent? sem = new Parameters.ParameterComponent();
            sem.Name = "property";

            var pcStem = new Parameters.ParameterComponent();
            pcStem.Name = "code";
            pcStem.Value = new Code("stem");

            sem.Part.Add(pcStem);

            var pcStemURI = new Parameters.ParameterComponent();
            pcStemURI.Name = "subproperty";
            pcStemURI.Part.Add(new Parameters.ParameterComponent() { Name = "code", Value = new Code("stemUri") });
            pcStemURI.Part.Add(new Parameters.ParameterComponent() { Name = "value", Value = new FhirUri(((IResource)pccs.CodableStem).URI.LinURIWithReleaseIdToLinURIWithoutReleaseId())});

            sem.Part.Add(pcStemURI);

            var pcCodeStemCode = new Parameters.ParameterComponent();
            pcCodeStemCode.Name = "subproperty";
            pcCodeStemCode.Part.Add(new Parameters.ParameterComponent() { Name = "code", Value = new Code("stemCode") });
            pcCodeStemCode.Part.Add(new Parameters.ParameterComponent() { Name = "value", Value = new Code(((ILinearizationConcept)pccs.CodableStem).TheCode)});

            sem.Part.Add(pcCodeStemCode);


            var pcStemStr = new Parameters.ParameterComponent();
            pcStemStr.Name = "subproperty";
            pcStemStr.Part.Add(new Parameters.ParameterComponent() { Name = "code", Value = new Code("stemLabel") });
            pcStemStr.Part.Add(new Parameters.ParameterComponent() { Name = "value", Value = new FhirString(pccs.GetStemLabel(lang, true)) });

            sem.Part.Add(pcStemStr);


            p.Parameter.Add(sem);

            // Axis properties are appended after the stem, so they always come last in the result.
            AddPCCS(pccs, lang, p);

            return p;

        }

         /// <summary>
         /// Adds one property per key/value entry of AxisToValueIds, in its enumeration order. Each
         /// has code postcoordinationValues, the axis key as a string value, then one subproperty
         /// per selected value with its code, its linearization URI without release id, and its
         /// label. An axis with two values therefore yields a property with 2 + 2 = 4 parts.
         /// </summary>
         private static void AddPCCS(PostcoordinationCodeSet pccs, Language lang, Parameters entityParameters)
        {
            foreach(var kvp in pccs.AxisToValueIds)
            {
                string propertyUriValue = kvp.Key;
                
                //Add property
                Parameters.ParameterComponent pc = new Parameters.ParameterComponent();
                pc.Name = "property";

                var pcCode = new Parameters.ParameterComponent();
                pcCode.Name = "code";
                pcCode.Value = new Code("postcoordinationValues");

                pc.Part.Add(pcCode);

                var pcValue = new Parameters.ParameterComponent();
                pcValue.Name = "value";
                pcValue.Value = new FhirString(propertyUriValue);

                pc.Part.Add(pcValue);



                foreach(var pccvs in kvp.Value)
                {
                    //Subproperty
                    var pcSubproperty = new Parameters.ParameterComponent();
                    pcSubproperty.Name = "subproperty";

                    pcSubproperty.Part.Add(new Parameters.ParameterComponent(){Name="code", Value= new Code(pccvs.GetTheCodeString(true))});
                    pcSubproperty.Part.Add(new Parameters.ParameterComponent(){Name="linearizationUri", Value= new FhirUri(pccvs.GetTheURIString(true,false).LinURIWithReleaseIdToLinURIWithoutReleaseId())});
                    pcSubproperty.Part.Add(new Parameters.ParameterComponent(){Name="label", Value= new FhirString(pccvs.GetLabel(lang, true))});

                    pc.Part.Add(pcSubproperty);

                }
                


                entityParameters.Parameter.Add(pc);
                

            }
        }



        /// <summary>
        /// Produces the parts of one designation: the term's language code, its label, and a use
        /// Coding whose system is the code system URL, whose code is the property URI and whose
        /// display is the property description.
        /// </summary>
        public static List<Tuple<string, Base>> AsDesignation(this IPropertyValue pv, string systemUrl)
        {
            List<Tuple<string, Base>> p = new List<Tuple<string, Base>>();
            p.Add(new Tuple<string, Base>("language", new Code(pv.TermValue.TheLanguage.LanguageCode)));
            p.Add(new Tuple<string, Base>("value", new FhirString(pv.TermValue.Label)));
            p.Add(new Tuple<string, Base>("use", new Coding(systemUrl, pv.TheProperty.GetPropertyUri(), pv.TheProperty.PropertyDescription)));
                
           
            return p;
        }

        /// <summary>
        /// The code part comes from the property argument, while the value's FHIR type depends on
        /// pv.TheProperty. Label properties give a string of the label and concept properties a
        /// Code of the concept id. The two related-entities properties give a Code of the string
        /// value, and everything else gives a string. The Code versus FhirString choice decides
        /// whether the value is serialized as valueCode or valueString.
        /// </summary>
        public static List<Tuple<string, Base>> AsProperty(this IPropertyValue pv, IProperty property)
        {
            List<Tuple<string, Base>> p = new List<Tuple<string, Base>>();
            p.Add(new Tuple<string, Base>("code", new Code(property.GetPropertyUri())));

            if(pv.TheProperty.GetPropertTypeEnum() == PropertyTypeEnum.LabelType)
            {
                p.Add(new Tuple<string, Base>("value", new FhirString(pv.TermValue.Label)));
            }
            else if(pv.TheProperty.GetPropertTypeEnum() == PropertyTypeEnum.ConceptType)
            {
                p.Add(new Tuple<string, Base>("value", new Code(pv.ConceptValueId)));
            }
            else if(pv.TheProperty.PropertyID == "RelatedEntitiesInMaternalChapter"
                    || pv.TheProperty.PropertyID == "RelatedEntitiesInPerinatalChapter")
            {
                p.Add(new Tuple<string, Base>("value", new Code(pv.StringValue.TheString)));
            }
            else
            {
                p.Add(new Tuple<string, Base>("value", new FhirString(pv.StringValue.TheString)));
            }

            return p;
        }

        /// <summary>
        /// Describes one postcoordination scale of the entity. Its value is the schema base
        /// followed by the axis's simplified name, and the valueSet subproperty is the entity URI
        /// plus /postcoordinationScale/ and that same name. requiredPostcoordination is true only
        /// when the entity's availability for the axis is Required. allowMultipleValues carries the
        /// axis setting's ToString() text.
        /// </summary>
        public static Parameters.ParameterComponent AsParameterComponent(this PostcoordinationScale pcs, IPostcoordinatableLinearizationConcept entity)
        {
            Parameters.ParameterComponent pcRegular = new Parameters.ParameterComponent();
            pcRegular.Name = "property";

            var pcCode = new Parameters.ParameterComponent();
            pcCode.Name = "code";
            pcCode.Value = new Code("http://id.who.int/icd/schema/postcoordinationScale");

            pcRegular.Part.Add(pcCode);


            var pcValue = new Parameters.ParameterComponent();
            pcValue.Name = "value";
            pcValue.Value = new Code("http://id.who.int/icd/schema/" + pcs.PcAxis.SimplifiedAxisName);
            
            pcRegular.Part.Add(pcValue);

            var pcVS = new Parameters.ParameterComponent();
            pcVS.Name = "subproperty";
            string valueSetUri = ((IResource)entity).URI + "/postcoordinationScale/" + pcs.PcAxis.SimplifiedAxisName;
            pcVS.Part.Add(new Parameters.ParameterComponent{Name = "code", Value = new Code("http://id.who.int/fhir/extensions/valueSet")} );
            pcVS.Part.Add(new Parameters.ParameterComponent{Name = "value", Value = new FhirUri(valueSetUri)});

            pcRegular.Part.Add(pcVS);
            

            var pcReq = new Parameters.ParameterComponent();
            pcReq.Name = "subproperty";
            pcReq.Part.Add(new Parameters.ParameterComponent{Name = "code", Value = new Code("http://id.who.int/icd/schema/requiredPostcoordination")} );
            pcReq.Part.Add(new Parameters.ParameterComponent{Name = "value", Value = new FhirBoolean(entity.GetPostCoordinationAvailability(pcs.PcAxis)== PostcoordinationAvailabilityEnum.Required)});

            pcRegular.Part.Add(pcReq);

            var pcMultVal = new Parameters.ParameterComponent();
            pcMultVal.Name = "subproperty";
            pcMultVal.Part.Add(new Parameters.ParameterComponent{Name = "code", Value = new Code("http://id.who.int/icd/schema/allowMultipleValues")} );
            pcMultVal.Part.Add(new Parameters.ParameterComponent{Name = "value", Value = new FhirString(pcs.PcAxis.AllowMultipleValues.ToString())});

            pcRegular.Part.Add(pcMultVal);

            return pcRegular;

        }

        /// <summary>
        /// The code part is whatever name the caller passes, such as id, parent or child;
        /// linearization concepts contribute UriWithoutMinorVersion, and any other concept its full
        /// URI.
        /// </summary>
        public static List<Tuple<string, Base>> AsProperty(this IConcept entity, string propertyUri)
        {
            List<Tuple<string, Base>> p = new List<Tuple<string, Base>>();
            p.Add(new Tuple<string, Base>("code", new Code(propertyUri)));

            var lcEntity = entity as ILinearizationConcept;
            if(lcEntity!=null)
            {
                p.Add(new Tuple<string, Base>("value", new FhirString(lcEntity.UriWithoutMinorVersion)));
            }
            else
            {
                p.Add(new Tuple<string, Base>("value", new FhirString(entity.URI)));
            }
            

            return p;
        }

        /// <summary>
        /// Property IDs matched exactly and case-sensitively to decide which values the concept
        /// AsParameters writes as designations.
        /// </summary>
        static string[] _designationProperties = {"Title", "Definition", "LongDefinition", "FullySpecifiedName", "Synonym", "Inclusion"};


    }

}
