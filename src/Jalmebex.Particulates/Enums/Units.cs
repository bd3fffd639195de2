/*
 * Measurement units with their display symbols. Values are implicit, counting from 0 in
 * declaration order. Inserting or reordering members therefore changes the numbers of those after
 * them; none, for example, is currently 2.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalmebex.Particulates.Enums;

public enum Units : int
{
    [Display(Name = "μg/m³")]
    ug,
    [Display(Name = "mg/m³")]
    mg,
    [Display(Name = "")]
    none,
    [Display(Name = "mL/min")]
    milliLitreMinute,
    [Display(Name = "mV")]
    milliVolt,
    [Display(Name = "mA")]
    milliAmp,
    [Display(Name = "μA")]
    microAmp,
    [Display(Name = "°C")]
    degreesCentigrade,
    [Display(Name = "%rh")]
    percentageRh,
    [Display(Name = "mPSI")]
    mPSI,
    [Display(Name = "particles/litre")]
    particlesPerLitre,
    [Display(Name = "kg/m³")]
    kilogramsMetreCubed,
}
