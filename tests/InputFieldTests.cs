/*
 * Checks the binding of the input fields both ways: a value set in code raises a change for the
 * text property and updates it, and typed text becomes the value only when the validator accepts
 * it.
 */
using System.Collections.Generic;
using Meldevio.Device.Dtm;
using Xunit;

namespace DtmSuite.Tests
{
    /// <summary>
    /// The device DTM's input fields as the device window binds them.
    /// </summary>
    public class InputFieldTests
    {
        [Fact]
        public void A_value_set_in_code_reaches_the_bound_text_and_an_entry_the_validator_accepts_becomes_the_value()
        {
            var coefficient = new DoubleInput();
            var currentLoop = new CurrentLoopInput();
            var changed = new List<string>();
            coefficient.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            currentLoop.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            coefficient.Value = 1.5;
            currentLoop.SetCurrentLoopValue = 12.5f;
            // Each field announces a change of its text property, once per field, in the order the
            // values were set.
            Assert.Equal(new[] { nameof(DoubleInput.Input), nameof(CurrentLoopInput.SetCurrentLoopValueInput) }, changed);
            Assert.Equal("12.5", currentLoop.SetCurrentLoopValueInput);

            coefficient.SetValidator(value => value > 0 ? null : "Коэффициент должен быть больше 0.");
            coefficient.Input = "2.5";
            Assert.Null(coefficient[nameof(DoubleInput.Input)]);
            Assert.Equal(2.5, coefficient.Value);
            coefficient.Input = "-1";
            // A rejected entry leaves an error under Input and keeps the previous value of 2.5.
            Assert.NotNull(coefficient[nameof(DoubleInput.Input)]);
            Assert.Equal(2.5, coefficient.Value);
        }
    }
}
