-- Library script: small helpers mission scripts may call.
function clamp(value, low, high)
  if value < low then return low end
  if value > high then return high end
  return value
end
