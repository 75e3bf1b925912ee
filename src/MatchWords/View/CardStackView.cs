/*
 * Lays out one CardStack's cards as a vertical fan inside the control, and forwards taps and long
 * presses as events that carry that stack. Arrange derives the card offsets from the control size.
 * Each Update then places every card's view, glides in cards that changed stacks, and sets their
 * draw order and visibility.
 */
using System;
using NorreTo.Game;
using MatchWords.Controls;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchWords.View;

public sealed class CardStackView : Control
{
	private CardStack _stack;

    private readonly TapGestureRecognizer _tapRecognizer;

    public event EventHandler<CardStack> Tapped;

    public event EventHandler<CardStack> LongPressed;

    private Vector2 _cardOffset;
    private float _overflowHeight;
    private float _maxStackOffset;

    public CardStackView()
    {
        HitTestVisible = true;
        _tapRecognizer = new TapGestureRecognizer(this)
        {
            Tapped = OnTapped,
            LongPressed = OnLongPressed
        };
    }

    public CardStack Stack
    {
        get => _stack;
        // Also points the stack's View back at this control.
        set
        {
            _stack = value;
            if (value != null)
            {
                value.View = this;
            }
        }
    }

    public override void Arrange()
    {
        base.Arrange();

        // Cards are square and centred on their position: for a portrait control, the first card
        // moves up by half the unused height to sit at the top, and the rest step down into it.
        // For a 200 by 300 control, 100 is left over and the offset is -50.
        _cardOffset = new Vector2(0.0f, (Size.Width - Size.Height) / 2);
        // This is the spare portrait height the cards can spread through; a square control leaves
        // zero, and the cards sit on top of each other.
        _overflowHeight = Size.Height - Size.Width;
        _maxStackOffset = _overflowHeight / 4.0f;
    }

    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);

        _tapRecognizer.Update(gameTime);

        var stack = _stack;
        if (stack != null && stack.Count > 0)
        {
	        // Spacing shrinks as the stack grows but never exceeds a quarter of the spare height.
	        // With 100 spare pixels, two cards step 25 apart and eight cards step 12.5.
	        var stackOffset = Math.Min(_maxStackOffset, _overflowHeight / stack.Count);
	
	        for (var i = 0; i < stack.Count; i++)
	        {
		        var card = stack.GetAt(i);
		
		        var cardView = card.View;
		        var desiredPosition = Position + _cardOffset + new Vector2(0.0f, i * stackOffset);
		
		        if (card.HasChangedStacks)
		        {
			        card.HasChangedStacks = false;
			        // Below, the view moves straight to its new slot. Starting the translation at
			        // the old-minus-new delta keeps it drawn where it was, and it then glides into
			        // place.
			        cardView.TranslateFromDelta(cardView.Position - desiredPosition, Vector2.Zero, TimeSpan.FromMilliseconds(600), TimeSpan.FromMilliseconds(250)); 
		        }
		
		        cardView.Position = desiredPosition;
		
		        // Draw order is reassigned only once a card has stopped moving, so a card in
		        // flight keeps its previous order.
		        if (cardView.Translation == Vector2.Zero)
		        {
			        cardView.SortOrder = i;
		        }
		
		        var isVisible = Visible && !card.IsComplete;
		        if (cardView.IsVisible != isVisible)
		        {
			        cardView.IsVisible = isVisible;
		        }
	        }
        }
    }

    public override bool HandlePointerEvent(PointerEventArgs e)
    {
        return _tapRecognizer.HandlePointerEvent(e);
    }

    private void OnTapped(TappedEventArgs e)
    {
        Tapped?.Invoke(this, Stack);
    }
    private void OnLongPressed()
    {
        LongPressed?.Invoke(this, Stack);
    }
}
